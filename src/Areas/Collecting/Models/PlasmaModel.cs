/*
 * Declares the ModelBase-derived part of PlasmaModel with two editing switches, both false unless
 * a caller turns them on.
 */
using CALNELIA.Utility;
using System.Web;

namespace CALNELIA.Web.Areas.Collecting.Models
{
    public partial class PlasmaModel : CALNELIA.Web.Models.ModelBase
    {
        public bool AllowEditWeighPlasmaBag { get; set; } = false;

        /// <summary>
        /// 是否修改血浆袋秤重信息
        /// 在血浆袋封袋之前修改血浆信息和秤重信息
        /// </summary>
        public bool ModifyPlasmaAndWeighingInfoBeforePackaging { get; set; } = false;
    }
}
