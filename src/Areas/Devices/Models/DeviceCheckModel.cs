using CALNELIA.Utility.Enum;
using CALNELIA.Web.Models;
using System;
using System.ComponentModel.DataAnnotations;

namespace CALNELIA.Web.Areas.Devices.Models
{
    /// <summary>
    /// 设备检查模型
    /// </summary>
    public class DeviceCheckModel : ModelFullBase
    {
        /// <summary>
        /// 设备
        /// </summary>
        public Guid? DeviceInfoId { get; set; }
        /// <summary>
        /// 检查人员
        /// </summary>
        public string CheckUserName { get; set; }
        /// <summary>
        /// 检查日期
        /// </summary>
        public DateTime? CheckDate { get; set; }
        /// <summary>
        /// 检查单位
        /// </summary>
        public string CheckUnit { get; set; }
        /// <summary>
        /// 检测证书
        /// </summary>
        public string CheckCertificate { get; set; }
        /// <summary>
        /// 检查依据
        /// </summary>
        public string CheckGist { get; set; }
        /// <summary>
        /// 处理方式
        /// </summary>
        public DeviceCheckHandleEnum? Handle { get; set; }
        /// <summary>
        /// 检查结论
        /// </summary>
        public string Conclusion { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }
        /// <summary>
        /// 设备信息
        /// </summary>
        public DeviceInfoModel DeviceInfo { get; set; }
        /// <summary>
        /// 检查类型
        /// </summary>
        public string SearchType { get; set; }
    }
}
