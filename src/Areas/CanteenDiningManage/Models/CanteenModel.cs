/*
 * Holds one canteen record: an optional link to a registration, as both a nullable id and the
 * loaded RegistrationModel, plus creation and optional update times, and the supply number, card
 * and ID-number strings.
 */
using System;
using System.Web;
using CALNELIA.Web.Models;
using CALNELIA.Database.Entity;
using CALNELIA.Web.Areas.Regist.Models;

namespace CALNELIA.Web.Areas.CanteenDiningManage.Models
{
    public class CanteenModel : ModelBase
    {
        /// <summary>
        /// 采血登记Id
        /// </summary>
        public Guid? RegistrationId { set; get; }
        public virtual RegistrationModel Registration { get; set; }
        public DateTime Created { get; set; }
        public DateTime? Updated { get; set; }
        /// <summary>
        /// 供餐编号
        /// </summary>
        public string SupplyNum { set; get; }
        /// <summary>
        /// 健康卡信息
        /// </summary>
        public string PlasmaCard { set; get; }
        /// <summary>
        /// 身份证
        /// </summary>
        public string IdNum { set; get; }
    }
}
