using CALNELIA.Utility.Enum;
using CALNELIA.Web.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace CALNELIA.Web.Areas.Devices.Models
{
    /// <summary>
    /// 领用记录项模型
    /// </summary>
    public class DeviceAcceptItemModel : ModelBase
    {
        /// <summary>
        /// 领用记录主键
        /// </summary>
        public Guid? DeviceAcceptId { get; set; }
        /// <summary>
        /// 设备信息主键
        /// </summary>
        public Guid? DeviceInfoId { get; set; }
        /// <summary>
        /// 设备状态
        /// </summary>
        public DeviceStatusEnum? Status { get; set; }
        /// <summary>
        /// 设备信息
        /// </summary>
        public DeviceInfoModel DeviceInfo { get; set; }
    }

    /// <summary>
    /// 设备领用模型
    /// </summary>
    public class DeviceAcceptModel : ModelFullBase
    {
        /// <summary>
        /// 领用人员
        /// </summary>
        public Guid? AcceptUserId { get; set; }
        /// <summary>
        /// 领用日期
        /// </summary>
        public DateTime? AcceptDate { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }
        /// <summary>
        /// 领用明细
        /// </summary>
        public List<DeviceAcceptItemModel> DeviceAcceptItems { get; set; }

        /// <summary>
        /// 领用人
        /// </summary>
        public string AcceptUserId_Name { get; set; }
    }
}
