using CALNELIA.Utility.Enum;
using CALNELIA.Web.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace CALNELIA.Web.Areas.Devices.Models
{
    /// <summary>
    /// 设备模型
    /// </summary>
    public class DeviceInfoModel : ModelFullBase
    {
        /// <summary>
        /// 编号
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 设备类型
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// 设备状态
        /// </summary>
        public DeviceStatusEnum Status { get; set; }
        /// <summary>
        /// 领用时间
        /// </summary>
        public DateTime? AcceptDate { get; set; }
        /// <summary>
        /// 购置时间
        /// </summary>
        public DateTime? PurchaseDate { get; set; }
        /// <summary>
        /// 维修时间
        /// </summary>
        public DateTime? RepairDate { get; set; }
        /// <summary>
        /// 预计报废时间
        /// </summary>
        public DateTime? PreScrapDate { get; set; }
        /// <summary>
        /// 使用单位
        /// </summary>
        public string Unit { get; set; }
        /// <summary>
        /// 品牌
        /// </summary>
        public string Brand { get; set; }
        /// <summary>
        /// 规格型号
        /// </summary>
        public string TypeNumber { get; set; }
        /// <summary>
        /// 出厂编号
        /// </summary>
        public string SerialNumber { get; set; }
        /// <summary>
        /// 制造供应商
        /// </summary>
        public string Manufacturer { get; set; }
        /// <summary>
        /// 技术描述
        /// </summary>
        public string TechnicalDescription { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 是否计量器具
        /// </summary>
        public bool IsMeterage { get; set; }
        /// <summary>
        /// 计量单位
        /// </summary>
        public string MeterageUnit { get; set; }
        /// <summary>
        /// 检定周期（月）
        /// </summary>
        public int InspectionCycle { get; set; }
        /// <summary>
        /// 下次检定时间
        /// </summary>
        public DateTime NextInspectionTime { get; set; }

        /// <summary>
        /// 设备检查项
        /// </summary>
        public List<DeviceCheckModel> DeviceChecks { get; set; }

        /// <summary>
        /// 设备领用
        /// </summary>
        public DeviceAcceptModel DeviceAccept { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public string Status_Name { get; set; }

        /// <summary>
        /// 是否计量器具是否下拉框值
        /// </summary>
        public int? IsMeterage_Value
        {
            // Gives the dropdown 1 for true and 0 for false, never null.
            get
            {
                return IsMeterage ? 1 : 0;
            }
            // Only 1 maps to true; 0, 2 or null all give false.
            set
            {
                IsMeterage = value == 1 ? true : false;
            }
        }

        /// <summary> 
        /// 标识是否领用过，当领用完成时不能再重复领用
        /// </summary>
        public bool? IsAccepted { get; set; } = false;
    }

    /// <summary>
    /// 查询设备检查模型
    /// </summary>
    public class QueryDeviceCheckModel : BaseQueryModel
    {
        /// <summary>
        /// 设备编号
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 设备类型
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Device check queries start with the criteria box and the read-card button hidden.
        /// </summary>
        public QueryDeviceCheckModel()
        {
            ShowCrteria = false;
            ShowReadCardButton = false;
        }
    }
    /// <summary>
    /// 查询领用查询模型
    /// </summary>
    public class QueryDeviceAcceptModel : BaseQueryModel
    {
        /// <summary>
        /// 设备编号
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 设备类型
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Accept queries start with the criteria box and the read-card button hidden, the same as
        /// check queries.
        /// </summary>
        public QueryDeviceAcceptModel()
        {
            ShowCrteria = false;
            ShowReadCardButton = false;
        }
    }

    /// <summary>
    /// 查询设备信息查询模型
    /// </summary>
    public class QueryDeviceInfoModel : BaseQueryModel
    {
        /// <summary>
        /// 设备类型
        /// </summary>
        public string Type { get; set; } = "";

        /// <summary>
        /// Device info queries hide the supply number and read-card button, and label the criteria
        /// box for code or name search.
        /// </summary>
        public QueryDeviceInfoModel()
        {
            ShowSupplyNum = false;
            ShowReadCardButton = false;
            CrteriaTitle = "查询条件";
            CrteriaPlaceHolder = "设备编号/名称";
        }

    }
}
