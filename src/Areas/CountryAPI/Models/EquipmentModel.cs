using CALNELIA.Utility.Enum;
using System;

namespace CALNELIA.Web.Areas.CountryAPI.Models
{
    /// <summary>
    /// Equipment and area figures for one period. Areas are Single, while the counts are int.
    /// </summary>
    public class EquipmentModel
    {
        /// <summary>
        /// Id
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// da_time
        /// </summary>
        public string da_time { get; set; }

        /// <summary>
        /// 用地面积
        /// </summary>
        public Single zd_mj { get; set; }

        /// <summary>
        /// 建筑面积
        /// </summary>
        public Single jz_mj { get; set; }

        /// <summary>
        /// 卸载油罐区建筑面积
        /// </summary>
        public Single xzyf_jz_mj { get; set; }

        /// <summary>
        /// 油污油水罐区建筑面积
        /// </summary>
        public Single ywyf_jz_mj { get; set; }

        /// <summary>
        /// A Single area value, like the fields around it.
        /// </summary>
        public Single tjqy_mj { get; set; }

        /// <summary>
        /// 承租企业面积
        /// </summary>
        public Single cjqy_mj { get; set; }

        /// <summary>
        /// 同业企业面积
        /// </summary>
        public Single tyqy_mj { get; set; }

        /// <summary>
        /// 其他企业面积
        /// </summary>
        public Single other_mj { get; set; }

        /// <summary>
        /// 润滑油脂库罐区建筑面积
        /// </summary>
        public Single shyf_jz_mj { get; set; }

        /// <summary>
        /// These four fields are typed by EquipmentEnum.
        /// </summary>
        public EquipmentEnum slgd_ss { get; set; }
        public EquipmentEnum yjfd_ss { get; set; }
        public EquipmentEnum wscl_ss { get; set; }
        public EquipmentEnum wwcl_ss { get; set; }
        /// <summary>
        /// 卡油升油机泵
        /// </summary>
        public int kysy_xjj_num { get; set; }

        /// <summary>
        /// 脉冲泵
        /// </summary>
        public int mby_num { get; set; }

        /// <summary>
        /// 齿轮泵
        /// </summary>
        public int xbj_num { get; set; }

        /// <summary>
        /// 明码计仓
        /// </summary>
        public int mmjc_num { get; set; }

        /// <summary>
        /// 抽吸式罐车油气回收装置
        /// </summary>
        public int shfx_num { get; set; }

        /// <summary>
        /// 系统节能阀
        /// </summary>
        public int xxb_num { get; set; }

        /// <summary>
        /// 双底油罐汽车发油设备
        /// </summary>
        public int sdj_num { get; set; }

        /// <summary>
        /// 油罐
        /// </summary>
        public int lk_num { get; set; }

        /// <summary>
        /// Created
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// Updated
        /// </summary>
        public DateTime? Updated { get; set; }

    }
}
