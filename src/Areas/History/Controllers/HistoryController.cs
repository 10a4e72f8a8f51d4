/*
 * Serves the admin history screens. Index turns a chosen record kind ("work") and a search key
 * into a dictionary that maps record-type names to id strings. It passes that dictionary, with the
 * date range and paging values, to the history service, then resolves operator ids to user names
 * and sorts the results newest first. The four Get…TargetId helpers do the key-to-id lookups, and
 * each returns an empty dictionary when the key is null. Three of them swallow service exceptions
 * and still add an entry using the preconstructed DTO's Id. search shows a single history entry by
 * its id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Web.Areas.History.Models;
using CALNELIA.DTO.History;
using CALNELIA.Service;
using CALNELIA.Utility;
using CALNELIA.Web.Controllers;
using CALNELIA.DTO;
using CALNELIA.DTO.Plasma.PhysicalInfo;
using CALNELIA.DTO.Plasma.PlasmaStorage;
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.Database.Entity.ArchiveMigration;
using CALNELIA.DTO.User;
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.History.Controllers
{
    public class HistoryController : BaseController
    {
        public override string ViewPower
        {
            get { return "System_Admin"; }
        }
        // GET: History
        public ActionResult Index(QuerHistoryModel model)
        {

            List<HistoryModel> HistoryList = new List<HistoryModel>();
            String work = model.work;
            Dictionary<string, string> TargetId = new Dictionary<string, string>();
            // work comes from the selection list built below. A value matching none of the four
            // branches leaves TargetId empty, and so does a null search key in any helper.
            if (work == "archives")
            {
                TargetId = GetArchivesTargetId(model.idnum);
            }
            if (work == "SupplySn")
            {
                TargetId = GetSupplySnTargetId(model.SupplySn);
            }
            if (work == "test")
            {
                TargetId = GetTestTargetId(model.idnum);
            }
            if (work == "pay")
            {
                TargetId = GetPayTargetId(model.SupplySn);
            }
            // Receives the total match count from GetHistoryList through its out parameter, and
            // stays 0 when no query runs.
            int intfs = new int();

            var UserList = ServiceManagerFactory.CreateUserManagementService(UserGuid).GetAllUsers();
            // With no target ids the history service is not called, so the page shows an empty
            // list and model.Total keeps its incoming value.
            if (TargetId.Count == 0)
            {



            }
            else
            {
               // The archives and test branches looked up by model.idnum, while SupplySn and pay
               // used model.SupplySn. The count reported here is stored on model.Total.
               var history= ServiceManagerFactory.CreateHistoryService(UserGuid).GetHistoryList(TargetId, model.From, model.To, model.Offset, model.Limit, out intfs);
                model.Total = intfs;
                foreach (var item in history)
                {
                    HistoryList.Add(ModelTransfer.HistoryModelTransfer(item));
                }
            }
            foreach (var item in HistoryList)
            {
                //根据查询结果遍历UserList列表
                IEnumerable<UserDTO> name=null;
                try
                {
                    // OperatorName is read as a user Guid. new Guid throws on null or non-Guid
                    // text, and the catch below then shows the raw OperatorName instead. A valid
                    // Guid with no matching user gives an empty name.
                    name = UserList.Where(e => e.Id == new Guid(item.OperatorName));
                    if (name.Count()==0)
                    {
                        item.OperatorNamestring = "";
                    }
                    else {
                        item.OperatorNamestring = name.First().Name;

                    }
                   
                }
                catch
                {
                    item.OperatorNamestring = item.OperatorName;
                }
            }
            // Sorting happens in memory after name resolution, with the newest Created first, over
            // whatever records GetHistoryList returned.
            HistoryList = HistoryList.OrderByDescending(e => e.Created).ToList();

            List <SelectListItem> WorkList= new List<SelectListItem>();
            // These values are the exact strings Index compares model.work against, and archives
            // is marked as the default selection.
            WorkList.Add(new SelectListItem { Text = "档案", Value = "archives",Selected=true });
            WorkList.Add(new SelectListItem { Text = "血浆", Value = "SupplySn" });
            WorkList.Add(new SelectListItem { Text = "采前检测", Value = "test" });
            WorkList.Add(new SelectListItem { Text = "付费", Value = "pay" });
            ViewData["WorkList"] = WorkList;
            // Messages placed in TempData by an earlier request are copied to ViewBag for display.
            ViewBag.ErrorMsg = TempData["ErrorMsg"];
            ViewBag.CreateSuccess = TempData["CreateSuccess"];
            ViewBag.HistoryList = HistoryList;
            ViewBag.QueryModel = model;
            return View();

        }

        /// <summary>
        /// Loads one history record by its id through the history service, converts it with
        /// ModelTransfer and exposes it as ViewBag.History.
        /// </summary>
        public ActionResult search(Guid id)
        {

            CALNELIA.Web.Areas.History.Models.HistoryModel history = new CALNELIA.Web.Areas.History.Models.HistoryModel();
            HistoryDTO historyids = ServiceManagerFactory.CreateHistoryService(UserGuid).GetHistoryid(id);

            history = ModelTransfer.HistoryModelTransfer(historyids);

            ViewBag.History = history;
            return View();
        }



        /// <summary>
        /// 根据档案的idnum来查找该档案的id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetArchivesTargetId(string id)
        {
            // Once id is non-null, both the Archive and MigrateArchives keys are added. A lookup
            // that throws is ignored, and the preconstructed DTO's Id is written instead.
            Dictionary<string, string> archivesTargetId = new Dictionary<string, string>();
            ArchiveDTO archives = new ArchiveDTO();
            MigrateArchiveDTO MigArchives = new MigrateArchiveDTO();
            if (id == null)
            {
                return archivesTargetId;
            }
            try
            {
                archives = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByIdNum(id);
            }
            catch (Exception)
            {
            }
            try
            {
                // The migrated archive is looked up by archives.Id, so this call depends on the
                // archive lookup above having run first.
                MigArchives = ServiceManagerFactory.CreateMigrateArchiveService(UserGuid).GetMigrateArchive(archives.Id);
            }
            catch 
            {


            }
            archivesTargetId.Add("Archive", archives.Id.ToString());
            archivesTargetId.Add("MigrateArchives", MigArchives.Id.ToString());

            return archivesTargetId;

        }


        /// <summary>
        /// 根据血浆的SupplySn来查找该血浆的id
        /// </summary>
        /// <param name="SupplySn"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetSupplySnTargetId(string SupplySn)
        {
            Dictionary<string, string> SupplySnTargetId = new Dictionary<string, string>();
            PlasmaDTO plasma = new PlasmaDTO();
            if (SupplySn == null)
            {
                return SupplySnTargetId;
            }
            try
            {
               plasma  = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasma(SupplySn);  
            }
            catch (Exception)
            {
                // Unlike the other helpers, a failed plasma lookup returns the empty dictionary,
                // which makes Index skip the history query.
                return SupplySnTargetId;
            }
            SupplySnTargetId.Add("Plasma", plasma.Id.ToString());

            return SupplySnTargetId;

        }
        /// <summary>
        /// 根据档案的idnum来查找该档案的id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetTestTargetId(string id)
        {
            // Collects seven ids for the test work type. Every lookup after the archive is keyed
            // by archives.Id, so the archive lookup must come first.
            Dictionary<string, string> TestTargetId = new Dictionary<string, string>();
            ArchiveDTO archives = new ArchiveDTO();
            PhysicalExamRecordDTO physicalExamRecord = new PhysicalExamRecordDTO();
            RegistrationDTO registration = new RegistrationDTO();
            MedicalRecordDTO medicalRecord = new MedicalRecordDTO();
            XRayRecordDTO xrayRecord = new XRayRecordDTO();
            BloodSampleDTO bloodSample = new BloodSampleDTO();
            BloodTestResultDTO bloodTestRecord = new BloodTestResultDTO();
 
            if (id == null)
            {
                return TestTargetId;
            }

            try
            {
                archives = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByIdNum(id);
            }
            catch
            {
            }
            try
            {
                physicalExamRecord =
                    ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid).GetLastPhysicalExamRecord(archives.Id);
            }
            catch
            {
                
            }
            try
            {
                registration = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetLastRegistration(archives.Id, true);
            }
            catch
            {
               
            }
            try
            {

                medicalRecord = ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid).GetLastMedicalRecord(archives.Id);
            }
            catch
            {
               
            }
            try
            {

                xrayRecord =
                    ServiceManagerFactory.CreatePhysicalExaminationService(UserGuid).GetLastesXRayRecord(archives.Id);
            }
            catch
            {
               
            }
            try
            {

                bloodSample = ServiceManagerFactory.CreateSamplingService(UserGuid).GetLastSample(archives.Id);
            }
            catch
            {
               
            }

            try
            {

                bloodTestRecord = ServiceManagerFactory.CreateSamplingService(UserGuid).GetLastTestResult(archives.Id);
            }
            catch
            {
                
            }

            // Each lookup above that threw was swallowed, so all seven keys are still added, and
            // any failed one carries the Id of its preconstructed DTO.
            TestTargetId.Add("Archive", archives.Id.ToString());
            TestTargetId.Add("PhysicalExam", physicalExamRecord.Id.ToString());
            TestTargetId.Add("Registration", registration.Id.ToString());
            TestTargetId.Add("MedicalRecord", medicalRecord.Id.ToString());
            TestTargetId.Add("XRayRecord", xrayRecord.Id.ToString());
            TestTargetId.Add("BloodSample", bloodSample.Id.ToString());
            TestTargetId.Add("BloodTestResult", bloodTestRecord.Id.ToString());

            return TestTargetId;

        }


        /// <summary>
        /// Builds the ids for the pay work type: the plasma by SupplySn, and the payment through
        /// the registration found by the same SupplySn.
        /// </summary>
        public Dictionary<string, string> GetPayTargetId(string SupplySn)
        {
            Dictionary<string, string> PayTargetId = new Dictionary<string, string>();
            PlasmaDTO plasma = new PlasmaDTO();
            PaymentDTO payment = new PaymentDTO();
            if (SupplySn == null)
            {
                return PayTargetId;
            }
            try
            {
                plasma = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasma(SupplySn);
            }
            catch
            {
                
                
            }

            try
            {
                var registration = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetRegistration(SupplySn);
                // Payment is looked up by the registration's Id, so both calls share one try
                // block, and a throw in either lands in the catch.
                payment = ServiceManagerFactory.CreatePaymentService(UserGuid).GetPayment(registration.Id);
            }
            catch
            {
                // Whenever the registration or payment lookup throws, the Payment entry is added
                // with this fixed Guid.
                payment.Id=new Guid("00000000-0000-0000-0000-000000000000");
                
            }
            // The keys are fixed and distinct, so Dictionary.Add cannot hit a duplicate here.
            PayTargetId.Add("Plasma", plasma.Id.ToString());

            PayTargetId.Add("Payment", payment.Id.ToString());

            return PayTargetId;

        }

    }

}
