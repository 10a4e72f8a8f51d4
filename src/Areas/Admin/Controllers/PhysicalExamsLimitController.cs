/*
 * Admin pages that list, view, add and delete physical-exam limit rows, grouped by
 * PhysicalExamLimitEnum. Index builds one group per enum value, named by its description. Edit
 * loads one group's limits from the physical-examination service and maps them to view models,
 * newest first. Add and Delete call the same service and then redirect to Edit for the affected
 * group. The controller also overrides ViewPower with a fixed power name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using CALNELIA.DTO.Plasma.PhysicalInfo;
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.Admin.Models;
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.Admin.Controllers
{
    public class PhysicalExamsLimitController : AdminBaseController
    {
        public ActionResult Index()
        {
            IList<PhysicalExamLimitGroupModel> groups=new List<PhysicalExamLimitGroupModel>();
            // Enum.GetValues returns values in ascending numeric order, so the group list follows
            // that order.
            var names = Enum.GetValues(typeof(PhysicalExamLimitEnum));
            foreach (PhysicalExamLimitEnum item in names)
            {
                var name = item.ToDescription();
                groups.Add(new PhysicalExamLimitGroupModel(){Name = name,Enum = item});
            }
            ViewBag.ConfigurationGroups = groups;
            return View();
        }

        public ActionResult Edit(PhysicalExamLimitEnum group)
        {
            var limits = ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid).GetPhysicalExamLimit(group);
            var groupInfo = new PhysicalExamLimitGroupModel() {Name = group.ToDescription(),Enum = group,Limits = new List<PhysicalExamLimitModel>()};
            foreach (var limitDto in limits)
            {
                groupInfo.Limits.Add(new PhysicalExamLimitModel(){Id = limitDto.Id, ItemName = limitDto.ItemName, Gender = limitDto.Gender, MinAgeMonth = limitDto.MinAgeMonth, MaxAgeMonth = limitDto.MaxAgeMonth, MinValue = limitDto.MinValue, MaxValue = limitDto.MaxValue, ContrelFlag = limitDto.ContrelFlag, OverContrelFlag = limitDto.OverContrelFlag, Updated = limitDto.Updated});
            }
            // Sorting after mapping puts the most recently updated limit first; OrderByDescending
            // is stable, so rows with equal Updated values keep the order the service returned.
            groupInfo.Limits = groupInfo.Limits.OrderByDescending(l => l.Updated).ToList();
            var result=View(groupInfo);
            return result;
        }
        
        public ActionResult Add(PhysicalExamLimitModel limit)
        {
            // Id is not copied from the posted model. Updated is taken from the posted value as
            // is, not set here.
            var limitDto = new PhysicalExamLimitDTO() {ItemName = limit.ItemName, Gender = limit.Gender, MinAgeMonth = limit.MinAgeMonth, MaxAgeMonth = limit.MaxAgeMonth, MinValue = limit.MinValue, MaxValue = limit.MaxValue, ContrelFlag = limit.ContrelFlag, OverContrelFlag = limit.OverContrelFlag, Updated = limit.Updated };
            var createdLimitDto= ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid).CreatePhysicalExamLimit(limitDto);
            // ItemName is the group enum, so the redirect goes back to the Edit page of the group
            // the new row belongs to.
            return RedirectToAction("Edit", new {group=limit.ItemName});
        }

        /// <summary>
        /// Delete accepts only POST requests with a valid anti-forgery token. The item argument is
        /// used only to pick the Edit page to redirect to.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Delete(Guid id, PhysicalExamLimitEnum item)
        {
            ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid).DeletePhysicalExamLimit(id);
            return RedirectToAction("Edit", new {group = item});
        }

        public override string ViewPower
        {
            get
            {
                return "ExamLimitView";
            }
        }
    }
}
