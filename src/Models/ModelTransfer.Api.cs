/*
 * Converts the microplate client's API data to and from the rest of ModelTransfer. A user DTO
 * becomes a lab user model that carries only the user name. An uploaded Pifa_UpLoadODInfo becomes
 * a microplate data DTO with its detail rows. Physical exam info becomes its page model through
 * RegistrationTransfer.
 */
using System.Linq;
using CALNELIA.DTO.Microplate;
using CALNELIA.DTO.Plasma.PhysicalInfo;
using CALNELIA.DTO.User;
using CALNELIA.Web.Areas.PhysicalExamination.Models;
using CALNELIA.Web.Models.Microplate;

namespace CALNELIA.Web.Models
{
    public static partial class ModelTransfer
    {
        /// <summary>The signed-in lab user: his user name only (an empty model tells that there is none).</summary>
        public static MicroplateUserModel MicroplateUserTransfer(UserDTO dto) => new MicroplateUserModel { UserName = dto.UserName };

        public static MicroplateDataDTO MicroplateDataTransfer(Pifa_UpLoadODInfo model)
        {
            var dto = Copy<MicroplateDataDTO>(model.OD_Data);
            // A null OD_DataDetails list becomes an empty MicroplateDataDetails list, so the DTO
            // always carries a list.
            dto.MicroplateDataDetails = (model.OD_DataDetails ?? new System.Collections.Generic.List<Pifa_UpLoadODInfo.Up_OD_DataDetail>())
                .Select(Copy<MicroplateDataDetailDTO>).ToList();
            return dto;
        }

        public static PhysicalExamInfoModel PhysicalExamInfoTransfer(PhysicalExamInfoDTO dto) =>
            new PhysicalExamInfoModel { CurrentRegistration = RegistrationTransfer(dto.CurrentRegistration) };
    }
}
