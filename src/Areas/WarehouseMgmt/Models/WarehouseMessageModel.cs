/*
 * Carries the data for a warehouse message view: an id, a validation-result value named
 * WarehouseType, and the plasma station entries attached to the bill.
 */
using System;
using System.Collections.Generic;
using System.Web;
using CALNELIA.Utility;
using System.ComponentModel.DataAnnotations;
using CALNELIA.Web.Areas.Collecting.Models;



namespace CALNELIA.Web.Areas.WarehouseMgmt.Models
{
    public class WarehouseMessageModel : CALNELIA.Web.Models.BaseQueryModel
    {
        
        public Guid Id { set; get; }
        public Utility.Enum.TestValidationResultEnum WarehouseType { set; get;}



        public WarehouseMessageModel()
            : base()
        {
            // Both flags are set after the base constructor runs, so this view hides the criteria
            // panel and the read-card button whatever the base defaults are.
            this.ShowCrteria = false;
            this.ShowReadCardButton = false;
        }

        /// <summary>
        /// 单据所附浆站信息
        /// </summary>
        public List<PlasmaModel> PlasmaList { set; get; }
    }
}
