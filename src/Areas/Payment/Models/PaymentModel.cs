using CALNELIA.DTO;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Models;
using System;

namespace CALNELIA.Web.Areas.Payment.Models
{
    /// <summary>
    /// One payment record for a collection, with each subsidy split out and the donor, registration
    /// and duplicate check attached.
    /// </summary>
    public class PaymentModel : ModelBase
    {
        /// <summary>
        /// 采浆记录Id
        /// </summary>
        public Guid RegistrationId { get; set; }

        /// <summary>
        /// 营养补助费
        /// </summary>
        public decimal VaccineSubvention { get; set; }

        /// <summary>
        /// 误工补助
        /// </summary>
        public decimal LostIncome { get; set; }

        /// <summary>
        /// 健康补助
        /// </summary>
        public decimal ImmunizationAwarded { get; set; }

        /// <summary>
        /// 奖励补助
        /// </summary>
        public decimal Awarded { get; set; }

        /// <summary>
        /// 其他补助费用
        /// </summary>
        public decimal Awarded2 { get; set; }

        /// <summary>
        /// Held as text, unlike the integer AwardYears on the rule model.
        /// </summary>
        public string AwardYears { get; set; }

        /// <summary>
        /// 交通补助
        /// </summary>
        public decimal TransportFee { get; set; }

        /// <summary>
        /// 补助合计
        /// </summary>
        public decimal TotalFee { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// 支付人
        /// </summary>
        public string Payer { get; set; }

        /// <summary>
        /// 修改时间
        /// </summary>
        public DateTime Updated { get; set; }

        /// <summary>
        /// 支付人所属科室
        /// </summary>
        public string Dept { get; set; }

        public RegistrationModel Registration { get; set; }

        public ArchiveModel Archive { get; set; }

        public float CollectedVolume { get; set; }

        /// <summary>
        /// 返回到当日体检
        /// </summary>
        public bool ReturnToIntradayPlysicalExam { get; set; } = false;

        /// <summary>
        /// 保存并编辑
        /// </summary>
        public bool SaveToEdit { get; set; } = false;

        /// <summary>
        /// 重复支付的记录
        /// </summary>
        public PaymentModel DuplicatedPayment { get; set; }

        /// <summary>
        /// 血浆号
        /// </summary>
        public string SupplyNum { get; set; }

        /// <summary>
        /// 是否支付过
        /// </summary>
        public bool IsPaid { get; set; }
      
        /// <summary>
        /// Count and FindIndex carry list position data for the view.
        /// </summary>
        public int Count { get; set; }

        public int FindIndex { get; set; }

        //是否微信绑定过
        public bool isweichat { get; set; } = false;
        //是否在线支付
        public bool IsOnlinePaid { get; set; }

        public string Nurse { get; set; }

        public int LastPlasmaType { get; set; }

        public string LastSupplySn { get; set; }

        /// <summary>
        /// 领取每500毫升血浆维权补助
        /// </summary>
        public decimal VindicateFee { get; set; }

        /// <summary>
        /// 采浆日期
        /// </summary>
        public DateTime? DateCollected { get; set; }

        //本次留样补助
        public decimal ExtendFee1 { get; set; }

        //本次黄抗补助
        public decimal ExtendFee2 { get; set; }

        //本次单采血小板补贴
        public decimal ExtendFee3 { get; set; }

    }
}
