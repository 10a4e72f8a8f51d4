using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.ComponentModel.DataAnnotations;

namespace CALNELIA.Web.Models
{
    /// <summary>
    /// Time-range query for blood samples.
    /// </summary>
    public class MicroplateBloodSampleByTimeModel : APIBaseModel
    {
        /// <summary>
        /// Not nullable, so an omitted value binds as DateTime.MinValue rather than null and cannot
        /// be told apart from a real minimum date.
        /// </summary>
        public DateTime from { get; set; }

        /// <summary>
        /// Same as from: a missing value arrives as DateTime.MinValue, so a range with no end is
        /// indistinguishable from one ending at the minimum date.
        /// </summary>
        public DateTime to { get; set; }

        /// <summary>
        /// Nullable, so null means the caller gave no status, which is distinct from any numeric
        /// status.
        /// </summary>
        public int? SampleStatus { get; set; }

        /// <summary>
        /// Defaults to true, so a request that leaves this field out is treated as true; a caller
        /// must send false explicitly to get the other behaviour.
        /// </summary>
        public bool IsReceive { get; set; } = true;
    }

    /// <summary>
    /// Extends the blood sample model with receipt fields only.
    /// </summary>
    public class MicroplateBloodSampleForReceiveModel : MicroplateBloodSampleModel
    {
        /// <summary>
        /// Nullable, so a missing receive date stays null instead of becoming DateTime.MinValue.
        /// </summary>
        public DateTime? ReceiveDate { get; set; }

        /// <summary>
        /// Off unless the caller sets it, so an omitted field never turns automatic receipt on.
        /// </summary>
        public bool AutoReceive { get; set; } = false;

        public Guid SampleId { get; set; }
    }

    /// <summary>
    /// 异步批次扣减请求
    /// </summary>
    public class LibAsyncMaterialInventoriesRequestModel : APIBaseModel
    {
        /// <summary>
        /// 批次号
        /// </summary>
        public string BatchNum { get; set; }
    }

    // 库存数量校验请求
    public class LibCheckMaterialInventoriesQuantityRequestModel : APIBaseModel
    {
        /// <summary>
        /// 批次id列表
        /// </summary>
        public List<string> BatchIdList { get; set; }
    }

    // 库存数量校验响应
    public class LibCheckMaterialInventoriesQuantityResponseModel
    {
        /// <summary>
        /// When false, ErrorMsg carries the reason and Inventories may be null or incomplete.
        /// </summary>
        public bool Success { get; set; }

        public string ErrorMsg { get; set; }

        /// <summary>
        /// Reuses the deduction result shape, so Quantity here is a float.
        /// </summary>
        public List<LibAsyncMaterialInventoriesDataModel> Inventories { get; set; }
    }

    /// <summary>
    /// 异步批次扣减响应
    /// </summary>   
    public class LibAsyncMaterialInventoriesReponseModel
    {
        /// <summary>
        /// Free-text message; the per-batch results are in the list below.
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// 扣减结果
        /// </summary>
        public List<LibAsyncMaterialInventoriesDataModel> LibAsyncMaterialInventoriesDatas { get; set; }
    }


    /// <summary>
    /// 异步批次扣减结果
    /// </summary>
    public class LibAsyncMaterialInventoriesDataModel
    {

        /// <summary>
        /// Id
        /// </summary>
        public string InventoriesId { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string GoodsName { get; set; }

        /// <summary>
        /// 扣减数量
        /// </summary>
        public float Quantity { get; set; }

        /// <summary>
        /// 批次号
        /// </summary>
        public string BatchNum { get; set; }
    }

    /// <summary>
    /// Per-well row of a microplate result; unlike the other models it does not derive from
    /// APIBaseModel and holds its parent's MicroplateDataId.
    /// </summary>
    public class MicroplateDataDetailModel
    {
        /// <summary>
        /// MicroplateDataId
        /// </summary>
        public Guid MicroplateDataId { get; set; }
        /// <summary>
        /// 孔列号
        /// </summary>
        public string ColNum { get; set; }
        /// <summary>
        /// 孔行号
        /// </summary>
        public string RowNum { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// 测量长
        /// </summary>
        public string MeasureLenResult { get; set; }
        /// <summary>
        /// 测量宽
        /// </summary>
        public string ReferLenResult { get; set; }
        /// <summary>
        /// 结果
        /// </summary>
        public string Result { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime Created { get; set; }
        /// <summary>
        /// 更新时间
        /// </summary>
        public DateTime? Updated { get; set; }

    }
    /// <summary>
    /// Microplate test result header; the per-well rows travel in MicroplateDataDetails.
    /// </summary>
    public class MicroplateDataModel:APIBaseModel
    {
        /// <summary>
        /// 操作员
        /// </summary>
        public string Doctor { get; set; }

        /// <summary>
        /// 审核员
        /// </summary>
        public string Auditor { get; set; }

        /// <summary>
        /// 检测时间=》取血样接收时间
        /// </summary>
        public DateTime CheckDate { get; set; }

        /// <summary>
        /// 仪器设备名称=》标识:LChroma.T
        /// </summary>
        public string MachineName { get; set; }

        /// <summary>
        /// 检测项目=》标识:HBV-S标本类型种类，用于判断样本类型，已Curve值固定
        /// </summary>
        public string TestItem { get; set; }

        /// <summary>
        /// 测量长 标识:620
        /// </summary>
        public int MeasureLen { get; set; }
        /// <summary>
        /// 测量宽=》标识:0
        /// </summary>
        public int ReferLen { get; set; }
        /// <summary>
        /// 项目类型=》标识:DEM
        /// </summary>
        public string ItemType { get; set; }
        /// <summary>
        /// 温度=》标识:空字符串
        /// </summary>
        public string Temperature { get; set; }
        /// <summary>
        /// 空白对照=》标识:0.1
        /// </summary>
        public string BlankContrast { get; set; }
        /// <summary>
        /// 阴性对照=》标识:0.5
        /// </summary>
        public string NegativeContrast { get; set; }
        /// <summary>
        /// 阳性对照=》标识:2
        /// </summary>
        public string PositiveContrast { get; set; }
        /// <summary>
        /// 阳性控制=》标识:-3
        /// </summary>
        public string PositiveMath { get; set; }
        /// <summary>
        /// 临界值=》标识:2.1
        /// </summary>
        public string CutOff { get; set; }
        /// <summary>
        /// 灰色区域=》标识:-0.5～0.5
        /// </summary>
        public string GrayRange { get; set; }

        /// <summary>
        /// 湿度=》标识:64
        /// </summary>
        public string Humidity { get; set; }

        /// <summary>
        /// 试剂批号=》标识:
        /// </summary>
        public string ReagentBatch { get; set; }

        /// <summary>
        /// 试剂厂商=》标识:theproducterofthereagent
        /// </summary>
        public string ReagentProducer { get; set; }
        /// <summary>
        /// 垫板号=》标识:"LC7-20200902145002255094"
        /// </summary>
        public string BoardNum { get; set; }
        /// <summary>
        /// 试剂盒有效期=》标识:"2022-05-09 00:00:00"
        /// </summary>
        public DateTime? ExpiredDate { get; set; } = null;
        /// <summary>
        /// Not nullable, so an omitted value binds as DateTime.MinValue; only Updated can signal
        /// that no value was given.
        /// </summary>
        public DateTime Created { get; set; }
        public DateTime? Updated { get; set; }
        /// <summary>
        /// Stays null when the request carries no details, so readers must handle both null and an
        /// empty list.
        /// </summary>
        public IList<MicroplateDataDetailModel> MicroplateDataDetails { get; set; }
    }
    /// <summary>
    /// Carries only the test operator's name.
    /// </summary>
    public class MicroplateTestDoctorModel:APIBaseModel
    {
        public string DoctorName { get; set; }
    }
}
