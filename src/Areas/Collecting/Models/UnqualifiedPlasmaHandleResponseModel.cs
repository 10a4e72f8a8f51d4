/*
 * Links one plasma, by id and by loaded model, to an unqualified archive together with the reason
 * it was judged unqualified.
 */
using System;

namespace CALNELIA.Web.Areas.Collecting.Models
{
	public class UnqualifiedPlasmaHandleResponseModel:CALNELIA.Web.Models.ModelBase
	{		
		public Guid UnqualifiedArchiveId { get; set; }
		public Guid PlasmaId { get; set; }
        public string UnqualifiedPlasmaReason { get; set; }
        public PlasmaModel Plasma { get; set; }
	}
}
