/*
 * Holds four on/off switches, one each for HB, ALT, TP and PRO, that mark which items are enabled.
 * Each defaults to false when the object is built. It has no base class and no logic.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace CALNELIA.Web.Areas.BloodTest.Models
{
    public class BloodTestRuleModel
    {
        /// <summary>
        /// 血红蛋白
        /// </summary>
        public bool EnableHB
        {
            set;
            get;
        }
        /// <summary>
        /// 谷丙转氨酶
        /// </summary>
        public bool EnableALT
        {
            set;
            get;
        }
        /// <summary>
        /// 总蛋白
        /// </summary>
        public bool EnableTP
        {
            set;
            get;
        }
        /// <summary>
        /// 快检项目
        /// </summary>
        public bool EnablePRO
        {
            set;
            get;
        }
    }
}
