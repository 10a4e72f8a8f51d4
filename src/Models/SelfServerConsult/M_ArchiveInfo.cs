using System;
using System.Collections.Generic;

namespace CALNELIA.Web.Models.SelfServerConsult
{
    /// <summary>
    /// 自助版 - 档案信息
    /// </summary>
    public class M_ArchiveInfo
    {
        /// <summary>
        /// 档案Id
        /// </summary>
        public Guid ArchiveId { get; set; }
        /// <summary>
        /// 身份证号
        /// </summary>
        public string IdNum { get; set; }
        /// <summary>
        /// 浆员证号
        /// </summary>
        public string PlasmaCard { get; set; }
        /// <summary>
        /// 是否固定档案
        /// </summary>
        public bool IsRegular { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 档案类型
        /// </summary>
        public string ArchiveType { get; set; }

        /// <summary>
        /// 出生日期
        /// </summary>
        public string Birthday { get; set; }

        /// <summary>
        /// 身份证到期日期
        /// </summary>
        public string ExpireDate { get; set; }

        /// <summary>
        /// 性别
        /// </summary>
        public string Sex { get; set; }

        /// <summary>
        /// 血型
        /// </summary>
        public string BloodType { get; set; }
        /// <summary>
        /// 年龄
        /// </summary>
        public string Age { get; set; }
        /// <summary>
        /// 浆员证状态
        /// </summary>
        public string PlasmaStatus { get; set; }

        /// <summary>
        /// 联系方式
        /// </summary>
        public string Telphone { get; set; }

        /// <summary>
        /// 职业
        /// </summary>
        public string Job { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 民族
        /// </summary>
        public string Nation { get; set; }

        /// <summary>
        /// 建档时间
        /// </summary>
        public string CreateTime { get; set; }

        /// <summary>
        /// 住址
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// 注册档案类型
        /// </summary>
        public string RegisterArchiveTypeP { get; set; }

        /// <summary>
        /// 身份证照片
        /// </summary>
        public string IDPhotoAddress { get; set; }
        /// <summary>
        /// 指纹信息
        /// </summary>
        public List<string> FingerMsgList { get; set; }
        /// <summary>
        /// 是否允许讲站(自助进站时调用时使用)
        /// </summary>
        public bool IsAllowRegister { get; set; }
        /// <summary>
        /// 不允许讲站原因(自助进站时调用时使用)
        /// </summary>
        public string NotAllowReason { get; set; }
        /// <summary>
        /// Filled in only when the record is created; other calls may leave it as Guid.Empty and
        /// this name null.
        /// </summary>
        public Guid CreatorId { get; set; }
        public string Creator { get; set; }
    }

    /// <summary>
    /// 档案开启
    /// </summary>
    public class M_Archive_Req
    {
        /// <summary>
        /// 身份证号
        /// </summary>
        public string IdNum { get; set; }
    }
    /// <summary>
    /// Reply to an archive-open request. DailyOrder is the donor's queue position for the current
    /// day.
    /// </summary>
    public class M_Archive_Res
    {
        /// <summary>
        /// 当日序号
        /// </summary>
        public int DailyOrder { get; set; }
    }
    /// <summary>
    /// Result of taking a number. SupplyNum is built from DailyOrder and the date, so the two must
    /// stay in step. The flags only decide what is shown; they do not block entry.
    /// </summary>
    public class M_Archive_SupplyNum
    {
        /// <summary>
        /// 当日序号（订单当日的顺序号）
        /// </summary>
        public int DailyOrder { get; set; }
        /// <summary>
        /// 流水号（当日序号+年月日）
        /// </summary>
        public string SupplyNum { get; set; }
        /// <summary>
        /// 车费
        /// </summary>
        public decimal TransportFee { get; set; }
        /// <summary>
        /// 显示X光即将到期
        /// </summary>
        public bool ShowXrayAboutToExpired { get; set; }
        /// <summary>
        /// 显示心电图即将到期
        /// </summary>
        public bool ShowElectrocardiogramAboutToExpired { get; set; }
    }
}
