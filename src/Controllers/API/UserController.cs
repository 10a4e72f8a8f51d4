/*
 * Exposes two POST endpoints for the microplate client, both backed by the user management service
 * created with Guid.Empty. CheckLogin checks a user name and password, issues a new GUID token and
 * writes it to the Redis cache. ApiGetUser looks a user up by name and returns a model with a new
 * token. For an unknown user, both reply with a success response holding an empty
 * MicroplateUserModel rather than an error.
 */
using System;
using System.Web.Mvc;
using CALNELIA.DTO.User;
using CALNELIA.Service;
using CALNELIA.Utility.Exception;
using CALNELIA.Utility;
using CALNELIA.Web.Models;
using Newtonsoft.Json;
using CALNELIA.Redis;
using Quartz;
using Quartz.Impl;
using System.Net.Http;

namespace CALNELIA.Web.Controllers.API
{
    public class UserController : BaseApiController
    {

        /// <summary>
        /// 添加功能：添加API，检验用户登录是否成功
        /// </summary>
        /// <param name="userModel"></param>
        /// <returns></returns>

        [HttpPost]
        public HttpResponseMessage CheckLogin(MicroplateUserModel userModel)
        {
            try
            {
                // The service gets the password only after EncryptSha1 has been applied. A failed
                // lookup surfaces as UserNotExistException, which the catch below handles.
                UserDTO currentUserDto = ServiceManagerFactory.CreateUserManagementService(Guid.Empty).CheckLoginForMicroplate(userModel.UserName, userModel.Password.EncryptSha1());
                Guid guid = Guid.NewGuid();
                MicroplateUserModel currentUserModel = ModelTransfer.MicroplateUserTransfer(currentUserDto);
                currentUserModel.Token = guid.ToString();


                CacheHelper _redisHelper = CacheHelper.GetInstance();

                // The token is stored under the one fixed key "Token" in database DB11, so this
                // entry holds only the most recent login's token. The returned flag is not
                // checked.
                bool redisResult = _redisHelper.Set<string>("Token", currentUserModel.Token, null, Utility.Enum.DatabaseIndexEnum.DB11);

                
                return SuccessResponse(currentUserModel);
            }
            catch (UserNotExistException ex)
            {
                // A missing user still gets a success status, so callers tell failure apart by the
                // model's empty fields. Any other exception leaves the method.
                return SuccessResponse(new MicroplateUserModel());

            }
            
        }


        
        /// <summary>
        /// 添加功能：添加API，通过用户名判断用户是否存在
        /// </summary>
        /// <param name="userModel"></param>
        /// <returns></returns>
        [HttpPost]
        public HttpResponseMessage ApiGetUser(GetUserModel userModel)
        {
            try
            {
                UserDTO q = ServiceManagerFactory.CreateUserManagementService(Guid.Empty).GetUser(userModel.UserName);
                CacheHelper _redisHelper = CacheHelper.GetInstance();

                MicroplateUserModel currentUserModel = new MicroplateUserModel();
                // A null result also yields the empty model, the same reply as the
                // UserNotExistException path.
                if (q == null)
                {
                    return SuccessResponse(currentUserModel);
                }

                Guid guid = Guid.NewGuid();
               
                 currentUserModel = ModelTransfer.MicroplateUserTransfer(q);
                currentUserModel.Token = guid.ToString();
                return SuccessResponse(currentUserModel);
            }
            catch (UserNotExistException ex)
            {
                return SuccessResponse(new MicroplateUserModel());

            }
            
        }



        
    }
}
