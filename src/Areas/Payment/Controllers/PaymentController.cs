/*
 * Serves the plasma-donor payment screens: listing and searching payments, listing today's unpaid
 * plasmas, preparing and saving a new payment, and showing or editing a stored one. Every action
 * builds its services through ServiceManagerFactory with the current UserGuid. Data reaches the
 * views through ViewBag or a PaymentModel. Create gathers archive, registration, plasma and fee
 * figures to prefill the form, and Save posts it, writes an operation log and redirects back to
 * Create. View and Edit load a stored payment by Id, and the Edit post logs old and new fees,
 * gated by HasPayPermission.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using CALNELIA.DTO.User;
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.PersonalInfo;
using CALNELIA.Service;
using CALNELIA.DTO.Plasma.PlasmaStorage;
using CALNELIA.Utility.Exception;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility;
using CALNELIA.Web.Areas.Collecting.Models;
using CALNELIA.Web.Areas.Payment.Models;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Models;
using CALNELIA.DTO;
using CALNELIA.Utility.Pay;
using System.Threading;
using ThreadState = System.Threading.ThreadState;

namespace CALNELIA.Web.Areas.Payment.Controllers
{
    /// <summary>
    /// Inherits UserGuid, User and Log from its base classes and overrides ViewPower with
    /// "Payment"; every action creates its services anew per call rather than holding them in
    /// fields.
    /// </summary>
    public class PaymentController : PaymentBaseController
    {
        

        /// <summary>
        /// List & search payments
        /// </summary>
        /// <param name="model">QueryPaymentModel</param>
        /// <returns></returns>
        public ActionResult Index(QueryPaymentModel model)
        {
            // Filled by GetAllPaymentList through its out parameter with the count of all matches,
            // later stored in model.Total, while list holds only the slice chosen by Offset and
            // Limit.
            int total;
            var list = ServiceManagerFactory.CreatePaymentService(UserGuid).GetAllPaymentList(model.Crteria, model.From, model.To, model.Offset, model.Limit, out total, model.Station, model.SupplySn);
            IList<PaymentModel> payments = new List<PaymentModel>();
            // An empty page skips the loop and leaves payments empty, so the view still receives a
            // list.
            if (list.Count != 0)
            {
                foreach (var item in list)
                {
                    // The supply number links a payment to its plasma record; it is read before
                    // conversion because the plasma lookup below needs it.
                    string supplyNum = item.RegistrationDto.SupplyNum;
                    var payDto = ModelTransfer.PaymentTransfer(item);
                    // Any failure in the plasma lookup is swallowed, so a payment without a plasma
                    // record still appears, keeping the CollectedVolume and IsPaid that
                    // PaymentTransfer gave it.
                    try
                    {
                        var plasmaDto = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasma(supplyNum);
                        if (plasmaDto != null)
                        {
                            payDto.CollectedVolume = plasmaDto.CollectedVolume;
                            payDto.IsPaid = plasmaDto.IsPaid;
                        }
                    }
                    catch (Exception)
                    {
                    }

                    payments.Add(payDto);
                }
            }

            // Checked once per request against the SupplyPayModificationPermission setting and
            // handed to the view as ViewBag.pay.
            var isPay = HasPayPermission();

            ViewBag.pay = isPay;
            model.Total = total;

            ViewBag.Payment = payments;

            ViewBag.QueryModel = model;
            // Reads the message the Edit post puts in TempData["success"] before redirecting here;
            // TempData keeps it for this next request only.
            ViewBag.ErrorMsg = TempData["success"];

            return View();
        }

        /// <summary>
        /// List today's unpaid plasmas
        /// </summary>
        /// <returns></returns>
        public PartialViewResult Batch()
        {
            // Each unpaid plasma of today becomes a PlasmaModel for the partial view, with the
            // same true flag that PlasmaModels passes.
            IList<PlasmaDTO> list = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetTodayNoPayPlasmaList();
            var plasmaList = new List<PlasmaModel>();
            foreach (var item in list)
            {
                plasmaList.Add(ModelTransfer.PlasmaTransfer(item, true));
            }

            ViewBag.PlasmaList = plasmaList;
            return PartialView();
        }

        /// <summary>
        /// Create button action on new payment
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public ActionResult Create(PaymentIdsNumModel ids)
        {
            // The ExtendItem configuration group supplies the captions of the three extra fee
            // fields: the entry whose Value is ExtendFee1, ExtendFee2 or ExtendFee3 gives its
            // Text, and a missing entry yields null through ?. rather than throwing. Edit and View
            // repeat this lookup.
            var configurationList = ServiceManagerFactory.CreateConfigurationService(UserGuid).GetConfiguratuinByGroup(ConfigurationGroupEnum.ExtendItem.ToString());

            ViewBag.ExtendFee1 = configurationList.Where(e => e.Value == "ExtendFee1").FirstOrDefault()?.Text;
            ViewBag.ExtendFee2 = configurationList.Where(e => e.Value == "ExtendFee2").FirstOrDefault()?.Text;
            ViewBag.ExtendFee3 = configurationList.Where(e => e.Value == "ExtendFee3").FirstOrDefault()?.Text;
            
            var settingService = ServiceManagerFactory.CreateSettingService(UserGuid);

            // Only ReturnToIntradayPlysicalExam is copied from the request up front; Save reads it
            // back from the posted form to choose where to redirect.
            var paymentModel = new PaymentModel()
            {
                ReturnToIntradayPlysicalExam = ids.ReturnToIntradayPlysicalExam,
            };

            // Both switches are read once: IsShowPlasmasHistory controls every fill of
            // ViewBag.LastThreePlasmasInfo, and the other controls the days-since-last-donation
            // message.
            var isShowPlasmasHistory = settingService.GetBoolValue(SettingKeyEnum.IsShowPlasmasHistory);
            var isSupplyPaymentShowPlasmaDaySinceLastTime = settingService.GetBoolValue(SettingKeyEnum.IsSupplyPaymentShowPlasmaDaySinceLastTime);

            // Default empty list so the view finds a list even when history is off or no
            // registration is found; later steps may overwrite it several times and the last write
            // wins.
            ViewBag.LastThreePlasmasInfo = new List<PlasmaModel>();
            
            // Supply number passed in for edit mode: show the payment form for it
            if (!String.IsNullOrWhiteSpace(ids.SupplyNum) && ids.SaveToEdit)
            {
                // Edit mode, as in the redirect Save issues when IsEditModelToMakePayment is on:
                // the form gets empty archive and registration shells holding just the supply
                // number, and no lookups or fee calculations run.
                paymentModel.Archive = new ArchiveModel();
                paymentModel.Registration = new RegistrationModel();
                paymentModel.Registration.SupplyNum = ids.SupplyNum;
                paymentModel.SaveToEdit = ids.SaveToEdit;
            }
            else {
                // Outside edit mode the supply number is kept on the model so the page and the
                // later Save redirect can carry it.
                if(!String.IsNullOrWhiteSpace(ids.SupplyNum)) {
                    paymentModel.SupplyNum = ids.SupplyNum;
                }

                // With none of ID number, plasma card or supply number given, for example a
                // request with no query values, an empty form is shown and nothing is looked up.
                if (String.IsNullOrWhiteSpace(ids.IdNum) && String.IsNullOrWhiteSpace(ids.PlasmaCard) && String.IsNullOrWhiteSpace(ids.SupplyNum))
                {
                    paymentModel.Archive = new ArchiveModel();
                    paymentModel.Registration = new RegistrationModel();
                }
                else
                {
                    // The archive is found by ID number first and by plasma card only when no ID
                    // number is given; a supply number, when present, later replaces it with the
                    // registration's own archive.
                    ArchiveDTO archiveDto = null;
                    // Lookup failures land in the catch blocks below, which reset the form or keep
                    // it partly filled and set ViewBag.ErrorMsg instead of failing the request.
                    try
                    {
                        if (!String.IsNullOrWhiteSpace(ids.IdNum))
                            archiveDto = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByIdNum(ids.IdNum);
                        else if (!String.IsNullOrWhiteSpace(ids.PlasmaCard))
                        {
                            archiveDto = ServiceManagerFactory.CreateArchiveService(UserGuid).GetArchiveByPlasmaCard(ids.PlasmaCard);
                        }

                        // Starts as an empty DTO, so the steps below have an object when neither
                        // registration lookup runs.
                        RegistrationDTO regist = new RegistrationDTO();

                        // A supply number picks a specific registration and overrides any archive
                        // found by ID number or card, because archiveDto is reassigned from
                        // regist.Archive.
                        if (!String.IsNullOrWhiteSpace(ids.SupplyNum))
                        {
                            regist = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetRegistration(ids.SupplyNum);
                            if (regist != null)
                            {
                                if(isShowPlasmasHistory) {
                                    ViewBag.LastThreePlasmasInfo = PlasmaModels(regist.SupplyNum);
                                }

                                paymentModel.Registration = ModelTransfer.RegistrationTransfer(regist);
                                paymentModel.RegistrationId = paymentModel.Registration.Id;
                                archiveDto = regist.Archive;

                                // Days since the previous donation: 0 gives the
                                // first-donation-today message, and any other count is formatted
                                // into the interval message, e.g. 14 shows an interval of 14 days.
                                if (isSupplyPaymentShowPlasmaDaySinceLastTime)
                                {
                                    var days = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasmaDaySinceLastTimeForPayment(archiveDto.Id);
                                    ViewBag.DaysSinceLastTime = days == 0 ? "该浆员今天首次献浆" : string.Format("该浆员距离上一次献浆天数间隔为【{0}】天", days);
                                }

                                var registPaymentService = ServiceManagerFactory.CreatePaymentService(UserGuid);
                                // The transport fee is computed per registration Id; it is set
                                // here and set again in the common fee block below.
                                paymentModel.TransportFee = registPaymentService.GetTransportFee(regist.Id);
                            }
                        }
                        else
                        {
                            // Without a supply number, the archive's latest registration is used,
                            // with the true flag passed to GetLastRegistration as is.
                            if (archiveDto != null)
                                regist = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetLastRegistration(archiveDto.Id, true);

                            if (isShowPlasmasHistory)
                            {
                                ViewBag.LastThreePlasmasInfo = PlasmaModels(regist.SupplyNum);
                            }
                        }

                        // A missing archive still gives the view an empty ArchiveModel rather than
                        // null.
                        paymentModel.Archive = archiveDto != null ? ModelTransfer.ArchiveTransfer(archiveDto) : new ArchiveModel();

                        // GetPaymentModel wraps regist as a model and, when a payment already
                        // exists for it, attaches that payment as DuplicatedPayment; its fields
                        // are copied onto paymentModel further down.
                        var payment = GetPaymentModel(regist);
                        // Start of the counting window: 1 January of the current year by default,
                        // or exactly 12 months back when IsStatisticsPlasmaNumByLast12Month is
                        // set; on 15 March that is 1 January this year or 15 March last year.
                        DateTime from = new DateTime(DateTime.Now.Year, 1, 1);
                        if (settingService.GetBoolValue(SettingKeyEnum.IsStatisticsPlasmaNumByLast12Month))
                        {
                            from = DateTime.Today.AddMonths(-12);
                        }
                        // The window end defaults to now but moves to the plasma's Created time
                        // when a supply number is given, so the count stops at that plasma rather
                        // than including later ones.
                        var end = DateTime.Now;
                        if (!string.IsNullOrWhiteSpace(ids.SupplyNum))
                        {
                            // Fetched again by supply number so regist is this supply number's
                            // registration for the fee steps below.
                            regist = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetRegistration(ids.SupplyNum);
                            if (regist != null)
                            {
                                var plasmaDTO = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasma(ids.SupplyNum);
                                end = plasmaDTO.Created;
                                if (isShowPlasmasHistory)
                                {
                                    ViewBag.LastThreePlasmasInfo = PlasmaModels(regist.SupplyNum);
                                }
                            }
                        }
                        // Count is the number of the archive's plasmas inside the from-end window;
                        // it feeds GetAwarded and the award-vindicate lookup below.
                        if (archiveDto != null)
                            paymentModel.Count = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasmasByArchiveId(from, end, archiveDto.Id).Count;
                        // Taken from GetPaymentModel's result, replacing the registration set
                        // earlier in the supply-number branch.
                        paymentModel.Registration = payment.Registration;
                        paymentModel.RegistrationId = payment.RegistrationId;
                        paymentModel.DuplicatedPayment = payment.DuplicatedPayment;

                        //add for show last days
                        if (isSupplyPaymentShowPlasmaDaySinceLastTime)
                        {
                            var days = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasmaDaySinceLastTimeForPayment(archiveDto.Id);
                            ViewBag.DaysSinceLastTime = days == 0 ? "该浆员今天首次献浆" : string.Format("该浆员距离上一次献浆天数间隔为【{0}】天", days);
                        }
                        // The fee block runs only with a registration; volume and nurse come from
                        // the plasma record of its supply number.
                        if (regist != null)
                        {
                            var paymentService = ServiceManagerFactory.CreatePaymentService(UserGuid);
                            paymentModel.TransportFee = paymentService.GetTransportFee(regist.Id);

                            var plasmaDto = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasma(regist.SupplyNum);
                            if (plasmaDto != null)
                            {
                                paymentModel.IsOnlinePaid = plasmaDto.IsOnlinePaid;
                                // A paid plasma never gets new fee figures: under one configured
                                // company name the page stays with an already-paid message and
                                // IsPaid set, otherwise it redirects to View for the stored
                                // payment with the volume cast to an int.
                                if (plasmaDto.IsPaid)
                                {
                                    var paymentDto = ServiceManagerFactory.CreatePaymentService(UserGuid).GetPayment(regist.Id);

                                    if (ConfigHelper.CompanyName == CompanyNameEnum.JalraNix)
                                    {
                                        string supplyNum = regist.SupplyNum;
                                        var plasma = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasma(supplyNum);
                                        ViewBag.ErrorMsg = "该流水号已付费";
                                        paymentModel.IsPaid = true;
                                    }
                                    else
                                    {
                                        string supplyNum = regist.SupplyNum;
                                        var plasma = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasma(supplyNum);
                                        return RedirectToAction("View", new { Id = paymentDto.Id, CollectedVolume = (int)plasma.CollectedVolume, supplyNum = supplyNum });
                                    }
                                }
                                else
                                {

                                    // Current and previous plasmas for this supply number; the
                                    // previous one supplies LastPlasmaType and LastSupplySn when
                                    // IsShowLastPlasmaType is on, and both are passed to
                                    // GetAwarded.
                                    LastTwoPlasmaRecordDTO lastTwoPlasmaDtos = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetLastTwoPlasmasBySupplyNum(regist.SupplyNum);
                                    if (settingService.GetBoolValue(SettingKeyEnum.IsShowLastPlasmaType))
                                    {
                                        var LastPlasma = lastTwoPlasmaDtos.LastPlasma;
                                        if (LastPlasma != null)
                                        {
                                            paymentModel.LastPlasmaType = LastPlasma.PlasmaType;
                                            paymentModel.LastSupplySn = LastPlasma.SupplySn;
                                        }
                                    }

                                    paymentModel.CollectedVolume = plasmaDto.CollectedVolume;
                                    paymentModel.Nurse = plasmaDto.Creator;
                                    var plasmaCount = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasmasByArchiveId(DateTime.MinValue, DateTime.Now, paymentModel.Archive.Id).Count;
                                    // Each fee is computed by the payment service from the donor's
                                    // ID number and this supply number.
                                    paymentModel.LostIncome = paymentService.GetLostIncome(paymentModel.Registration.Archive.PersonalInfo.IDNum, paymentModel.Registration.SupplyNum);
                                    paymentModel.ExtendFee1 = paymentService.GetExtendFee1(paymentModel.Registration.Archive.PersonalInfo.IDNum, paymentModel.Registration.SupplyNum);
                                    paymentModel.ExtendFee2 = paymentService.GetExtendFee2(paymentModel.Registration.Archive.PersonalInfo.IDNum, paymentModel.Registration.SupplyNum);
                                    paymentModel.ExtendFee3 = paymentService.GetExtendFee3(paymentModel.Registration.Archive.PersonalInfo.IDNum, paymentModel.Registration.SupplyNum);
                                    // Awarded adds the award for this donation to what was already
                                    // awarded this year, e.g. 50 plus 30 earlier shows 80; the
                                    // additional award goes to Awarded2 on its own.
                                    var awardedThisYear = paymentService.GetAwardedOfThisYear(paymentModel.Registration.Archive.PersonalInfo.IDNum, paymentModel.Registration.SupplyNum);
                                    var awardAndAdditionalAward = paymentService.GetAwarded(lastTwoPlasmaDtos, paymentModel.Count, paymentModel.Archive.Created, regist.SupplyNum);
                                    paymentModel.Awarded = awardAndAdditionalAward.Award + awardedThisYear;
                                    paymentModel.Awarded2 = awardAndAdditionalAward.AdditionalAwardDraveLia;

                                    // The vaccine subvention is computed only when
                                    // Is194AddVaccineSubvention is on; otherwise VaccineSubvention
                                    // keeps the model's default.
                                    if (settingService.GetBoolValue(SettingKeyEnum.Is194AddVaccineSubvention))
                                    {
                                        decimal vaccineSubventionThisYear = paymentService.GetVaccineSubvention(paymentModel.Registration.Archive.PersonalInfo.IDNum, paymentModel.Registration.SupplyNum);
                                        paymentModel.VaccineSubvention = vaccineSubventionThisYear;
                                    }

                                    try
                                    {
                                        // The lookup takes the plasma count, the archive's
                                        // creation year and the current plasma's collection year;
                                        // when it throws NoAwardVindicateException the vindicate
                                        // fee becomes zero and AwardYears stays unset.
                                        var awardAndVindicate = ServiceManagerFactory.CreateAwardVindicateService(UserGuid).GetAwardVindicate(paymentModel.Count, paymentModel.Archive.Created.Year, lastTwoPlasmaDtos.CurrentPlasma.DateCollected.Year);
                                        paymentModel.AwardYears = awardAndVindicate.AwardYears.ToString();
                                        paymentModel.VindicateFee = awardAndVindicate.VindicateFee;
                                    }
                                    catch (NoAwardVindicateException)
                                    {
                                        paymentModel.VindicateFee = decimal.Zero;
                                    }
                                }
                            }
                            if (isShowPlasmasHistory)
                            {
                                ViewBag.LastThreePlasmasInfo = PlasmaModels(regist.SupplyNum);
                            }
                        }
                        // Chartered is read from whichever regist is current at this point and
                        // passed to the view.
                        ViewBag.IsChartered = regist.Chartered;
                    }
                    catch (ArchiveNotFoundException)
                    {
                        // No archive for the given ID or card: both parts of the form are reset
                        // and an error message is shown instead of failing the request.
                        paymentModel.Archive = new ArchiveModel();
                        paymentModel.Registration = new RegistrationModel();
                        ViewBag.ErrorMsg = "没有该用户档案信息";
                    }
                    catch (NoRegistrationException)
                    {
                        // Same reset when no registration is found, with its own message.
                        paymentModel.Registration = new RegistrationModel();
                        paymentModel.Archive = new ArchiveModel();
                        ViewBag.ErrorMsg = "没有该用户登记信息";
                    }
                    catch (NotFoundException ex)
                    {
                        // Any NotFoundException runs the archive and existing-payment steps at the
                        // end of this block; only one for which ex.Contains("plasma") is true also
                        // gets the no-donation message and the fee copying below.
                        if (ex.Contains("plasma"))
                        {
                            Log.Info("plasma not found:" + ex.ToString());
                            ViewBag.ErrorMsg = "该用户没有献浆";
                            var awardedThisYear = ServiceManagerFactory.CreatePaymentService(UserGuid).GetAwardedOfThisYear(paymentModel.Registration.Archive.PersonalInfo.IDNum, paymentModel.Registration.SupplyNum);
                            decimal vaccineSubventionThisYear = new decimal();
                            if (settingService.GetBoolValue(SettingKeyEnum.Is194AddVaccineSubvention))
                            {
                                vaccineSubventionThisYear = ServiceManagerFactory.CreatePaymentService(UserGuid).GetVaccineSubvention(paymentModel.Registration.Archive.PersonalInfo.IDNum, paymentModel.Registration.SupplyNum);
                            }
                            // Fees are copied from the existing payment; Awarded and
                            // VaccineSubvention add this year's totals on top, e.g. a stored award
                            // of 50 plus 30 for the year gives 80.
                            if (paymentModel.DuplicatedPayment != null)
                            {
                                paymentModel.LostIncome = paymentModel.DuplicatedPayment.LostIncome;
                                paymentModel.Awarded = paymentModel.DuplicatedPayment.Awarded + awardedThisYear;
                                paymentModel.Awarded2 = paymentModel.DuplicatedPayment.Awarded2;
                                paymentModel.TransportFee = paymentModel.DuplicatedPayment.TransportFee;
                                paymentModel.TotalFee = paymentModel.DuplicatedPayment.TotalFee;
                                paymentModel.VaccineSubvention = paymentModel.DuplicatedPayment.VaccineSubvention + vaccineSubventionThisYear;
                                paymentModel.ExtendFee1 = paymentModel.DuplicatedPayment.ExtendFee1;
                                paymentModel.ExtendFee2 = paymentModel.DuplicatedPayment.ExtendFee2;
                                paymentModel.ExtendFee3 = paymentModel.DuplicatedPayment.ExtendFee3;
                            }

                            // A payment already on the supply number's registration leads to the
                            // already-paid message or a redirect to View, as in the main path; any
                            // failure here is swallowed so the page still renders.
                            if (!String.IsNullOrEmpty(ids.SupplyNum))
                            {
                                try
                                {
                                    var regist = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetRegistration(ids.SupplyNum);
                                    var payment = ServiceManagerFactory.CreatePaymentService(UserGuid).GetPayment(regist.Id);
                                    if (payment != null)
                                    {
                                        if (ConfigHelper.CompanyName == CompanyNameEnum.JalraNix)
                                        {
                                            ViewBag.ErrorMsg = "该流水号已付费";
                                            paymentModel.IsPaid = true;
                                        }
                                        else
                                        {
                                            string supplyNum = regist.SupplyNum;
                                            var plasma = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasma(supplyNum);
                                            return RedirectToAction("View", new { Id = payment.Id, CollectedVolume = (int)plasma.CollectedVolume, supplyNum = supplyNum });
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                        // Converts the archive found before the exception, since the exception may
                        // have come before paymentModel.Archive was assigned.
                        paymentModel.Archive = ModelTransfer.ArchiveTransfer(archiveDto);
                        // An existing payment for this registration ends the create flow: the
                        // already-paid message under the configured company, otherwise a redirect
                        // to View with volume 0 and the stored registration's supply number.
                        if (paymentModel.DuplicatedPayment != null)
                        {
                            if (ConfigHelper.CompanyName == CompanyNameEnum.JalraNix)
                            {
                                ViewBag.ErrorMsg = "该流水号已付费";
                                paymentModel.IsPaid = true;
                            }
                            else
                            {
                                return RedirectToAction("View", new { Id = paymentModel.DuplicatedPayment.Id, CollectedVolume = 0, supplyNum = paymentModel.DuplicatedPayment.Registration.SupplyNum });
                            }
                        }
                    }
                }

            }

            return View(paymentModel);
        }

        /// <summary>
        /// Save button action on new payment
        /// </summary>
        /// <param name="model">PaymentModel.  handle null values retain with PaymentInfoBase class.</param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Save(PaymentModel model)
        {
            // The registration is loaded by Id to supply the supply number and the donor details
            // written to the log; the false flag is passed to GetRegistration as is.
            var registrationId = model.RegistrationId;
            var registDto = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetRegistration(registrationId, false);

            // When IsSetCreatedToSupplyDateTime is off the payment's Created becomes now; when on,
            // the posted Created value is kept.
            var useSupplyNumAsAuditDate = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.IsSetCreatedToSupplyDateTime);
            if(!useSupplyNumAsAuditDate) {
                model.Created = System.DateTime.Now;
            }
           
            // With IsEditModelToMakePayment on, the final redirect returns to Create in edit mode
            // for this supply number instead of a blank form.
            if (ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.IsEditModelToMakePayment))
            {
                model.SupplyNum = registDto.SupplyNum;
                model.SaveToEdit = true;
            }
            
            var payDto = ModelTransfer.PaymentTransfer(model);
            // The result flag only picks the message set below; the log entry and the integral
            // step run whether or not the payment was created.
            var result = ServiceManagerFactory.CreatePaymentService(UserGuid).CreatePayment(payDto, User.User.DeptCode);

            var sysLogService = ServiceManagerFactory.CreateSysOptionLogService(UserGuid);
            var slDto = sysLogService.GetLogOptionDto(SysOptionLogTypeEnum.NewPayment);
            // The last figure logged is the remainder TotalFee minus LostIncome, TransportFee and
            // Awarded, e.g. 300 total with 100, 20 and 50 logs 130 as other; a missing plasma card
            // logs a placeholder text.
            slDto.LogContent = string.Format("账号{0}在{1}新建了血浆付费，付费信息【身份证：{2}，姓名：{3}，供浆证号：{4}，供浆流水号：{5}，总费用：{6}（误工费{7},交通费{8},奖励{9},其它{10}）】",
                  User.UserName, DateTime.Now.ToString(), registDto.Archive.PersonalInfo.IDNum, registDto.Archive.PersonalInfo.Name, registDto.Archive.PlasmaCard ?? "无", registDto.SupplyNum,
                  payDto.TotalFee, payDto.LostIncome, payDto.TransportFee, payDto.Awarded, payDto.TotalFee - payDto.LostIncome - payDto.TransportFee - payDto.Awarded);
            sysLogService.CreateSysOptionLog(slDto);

            // Integral points are added for this registration; AlreadyExistException is ignored so
            // a repeated save still completes.
            try
            {
                uint addIntegral = ServiceManagerFactory.CreateIntegralService(UserGuid).AddIntegralAfterCollectingPlasma(model.RegistrationId, User.User.Name, User.User.DeptName);
            }
            catch (AlreadyExistException) { }

            // Returning to the intraday physical exam page skips the result message and the online
            // pay bill.
            if (model.ReturnToIntradayPlysicalExam == true) {
                 return RedirectToAction("Index", "IntradayPlysicalExam", new { Area = "Regist" });
            }
            else
            {
                if (result)
                {
                    TempData["success"] = "新建成功";
                }
                else
                {
                    TempData["success"] = "新建失败,该流水号已付费";
                }

                // Online billing runs only when the PaymentSystemIsOpen config is true, a plasma
                // of today exists for the registration and the form marked the payment as paid
                // online; SavePayBill gets the ID number, TotalFee, PaymentSystemUrl and
                // Station.Code.
                var isPaymentSystemOpen = ConfigHelper.GetBool("PaymentSystemIsOpen", false);
                if (isPaymentSystemOpen)
                {
                    var plamsaDto = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetTodayPlasmasByRegistrationId(model.RegistrationId);
                    if (plamsaDto != null && model.IsOnlinePaid)
                    {

                        PayService payService = new PayService();
                        payService.SavePayBill(registDto.Archive.PersonalInfo.IDNum, model.TotalFee,
                            ConfigHelper.GetStr("PaymentSystemUrl", ""), ConfigHelper.GetStr("Station.Code", ""));
                    }
                }
                return RedirectToAction("Create", new { SupplyNum = model.SupplyNum, SaveToEdit = model.SaveToEdit });
            }

        }

        /// <summary>
        /// The edit button action on view page
        /// </summary>
        /// <param name="Id">Payment Id</param>
        /// <param name="CollectedVolume"></param>
        /// <param name="supplyNum">Supply number</param>
        /// <returns></returns>
        public ActionResult Edit(Guid Id, float CollectedVolume, string supplyNum, bool autoPrintInPaid = false)
        {
            var configurationList = ServiceManagerFactory.CreateConfigurationService(UserGuid).GetConfiguratuinByGroup(ConfigurationGroupEnum.ExtendItem.ToString());

            ViewBag.ExtendFee1 = configurationList.Where(e => e.Value == "ExtendFee1").FirstOrDefault()?.Text;
            ViewBag.ExtendFee2 = configurationList.Where(e => e.Value == "ExtendFee2").FirstOrDefault()?.Text;
            ViewBag.ExtendFee3 = configurationList.Where(e => e.Value == "ExtendFee3").FirstOrDefault()?.Text;

            var isShowPlasmasHistory = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.IsShowPlasmasHistory);
            try
            {
                // A NotFoundException from any lookup in this block sends the user back to Index
                // instead of showing an error.
                var paymentDto = ServiceManagerFactory.CreatePaymentService(UserGuid).GetPaymentById(Id);
                var registDto = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetRegistration(paymentDto.RegistrationId, false);

                // The day message is built as in Create but without checking the
                // IsSupplyPaymentShowPlasmaDaySinceLastTime setting.
                var day = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasmaDaySinceLastTimeForPayment(paymentDto.RegistrationDto.Archive.Id);
                ViewBag.DaysSinceLastTime = day == 0 ? "该浆员今天首次献浆" : string.Format("该浆员距离上一次献浆天数间隔为【{0}】天", day);
                if (isShowPlasmasHistory)
                {
                    ViewBag.LastThreePlasmasInfo = PlasmaModels(paymentDto.RegistrationDto.SupplyNum);
                }

                var payment = ModelTransfer.PaymentTransfer(paymentDto);
                // Mostly copied from the stored payment; CollectedVolume comes from the request,
                // FindIndex is shifted by one (0 becomes 1), and autoPrintInPaid travels in
                // SaveToEdit, which the Edit post sets to true when IsEditModelToMakePayment is
                // on.
                var paymentModel = new PaymentModel
                {
                    Id = payment.Id,
                    LostIncome = payment.LostIncome,
                    TransportFee = payment.TransportFee,
                    Awarded = payment.Awarded,
                    Awarded2 = payment.Awarded2,
                    TotalFee = payment.TotalFee,
                    Archive = payment.Archive,
                    RegistrationId = registDto.Id,
                    Registration = payment.Registration,
                    CollectedVolume = CollectedVolume,
                    FindIndex = payment.FindIndex + 1,
                    Created = payment.Created,
                    VaccineSubvention = payment.VaccineSubvention,
                    SaveToEdit = autoPrintInPaid,
                    ExtendFee1 = payment.ExtendFee1,
                    ExtendFee2 = payment.ExtendFee2,
                    ExtendFee3 = payment.ExtendFee3,
                    IsOnlinePaid = payment.IsOnlinePaid,
                };
                if (ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.IsShowLastPlasmaType))
                {
                    var lastTwoPlasmaDtos = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetLastTwoPlasmasBySupplyNum(supplyNum);
                    var LastPlasma = lastTwoPlasmaDtos.LastPlasma;
                    if (LastPlasma != null)
                    {
                        paymentModel.LastPlasmaType = LastPlasma.PlasmaType;
                        paymentModel.LastSupplySn = LastPlasma.SupplySn;
                    }
                }
                // The nurse is the plasma's Creator; any failure leaves Nurse empty and the page
                // still shows.
                try
                {
                    var plasma = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasma(supplyNum);
                    paymentModel.Nurse = plasma.Creator;
                }
                catch (Exception) { }

                ViewBag.IsChartered = registDto.Chartered;

                return View(paymentModel);
            }
            catch (NotFoundException)
            {
                return RedirectToAction("Index");
            }

        }

        /// <summary>
        /// The save button action on edit page
        /// </summary>
        /// <param name="model">PaymentModel</param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Edit(PaymentModel model)
        {
            // Same permission check as the list page; a user not allowed by
            // SupplyPayModificationPermission is sent back to Index without saving.
            if (!HasPayPermission())
            {
                return RedirectToAction("Index");
            }

            var registDtoForOptionLog = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetRegistration(model.RegistrationId, false);

            // Old values are read before UpdatePayment and new values after it, so the log can
            // record each fee as old -> new.
            var paymentDtoForOldInfo = ServiceManagerFactory.CreatePaymentService(UserGuid).GetPaymentById(model.Id);

            // Set before the update and read by Index when the final redirect goes there.
            TempData["success"] = "修改成功";

            var payDto = ModelTransfer.PaymentTransfer(model);
            // Passes TopDeptCode, whereas Save passes DeptCode to CreatePayment.
            ServiceManagerFactory.CreatePaymentService(UserGuid).UpdatePayment(payDto, User.User.TopDeptCode);

            var paymentDtoForNewInfo = ServiceManagerFactory.CreatePaymentService(UserGuid).GetPaymentById(model.Id);


            var sysLogService = ServiceManagerFactory.CreateSysOptionLogService(UserGuid);
            var slDto = sysLogService.GetLogOptionDto(SysOptionLogTypeEnum.UpdatePayment);
            // The remainder is derived separately for old and new values as TotalFee minus
            // LostIncome, TransportFee and Awarded, e.g. 300-100-20-50 = 130.
            slDto.LogContent = string.Format("账号{0}在{1}修改了血浆付费，修改信息【身份证：{2}，姓名：{3}，供浆证号：{4}，供浆流水号：{5}，总费用：{6}-> {7}（误工费{8}-> {9},交通费{10}-> {11},奖励{12}-> {13},其它{14}-> {15}）】",
                User.UserName, DateTime.Now.ToString(), registDtoForOptionLog.Archive.PersonalInfo.IDNum, registDtoForOptionLog.Archive.PersonalInfo.Name, registDtoForOptionLog.Archive.PlasmaCard ?? "无", registDtoForOptionLog.SupplyNum,
                paymentDtoForOldInfo.TotalFee, paymentDtoForNewInfo.TotalFee, paymentDtoForOldInfo.LostIncome, paymentDtoForNewInfo.LostIncome, paymentDtoForOldInfo.TransportFee, paymentDtoForNewInfo.TransportFee, paymentDtoForOldInfo.Awarded, paymentDtoForNewInfo.Awarded,
                paymentDtoForOldInfo.TotalFee - paymentDtoForOldInfo.LostIncome - paymentDtoForOldInfo.TransportFee - paymentDtoForOldInfo.Awarded, paymentDtoForNewInfo.TotalFee - paymentDtoForNewInfo.LostIncome - paymentDtoForNewInfo.TransportFee - paymentDtoForNewInfo.Awarded);
            sysLogService.CreateSysOptionLog(slDto);

            // With IsEditModelToMakePayment on, the user returns to the Edit page with
            // autoPrintInPaid true, which becomes SaveToEdit on the model; otherwise to the list.
            if (ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.IsEditModelToMakePayment))
            {
                return RedirectToAction("Edit", new { Id = model.Id, CollectedVolume = model.CollectedVolume, supplyNum = model.SupplyNum, autoPrintInPaid = true });
            }
            else
                return RedirectToAction("Index");
        }

        private bool HasPayPermission()
        {
            // A default SettingDTO with Value "All" is passed along with the key; its Description
            // says All lets everyone edit payments, and otherwise the value lists account names
            // separated by English commas.
            var payPermission = ServiceManagerFactory.CreateSettingService(UserGuid).GetStringValue(SettingKeyEnum.SupplyPayModificationPermission, new SettingDTO()
            {
                Key = SettingKeyEnum.SupplyPayModificationPermission.ToString(),
                Value = "All",
                Type = SettingTypeEnum.Account,
                Title = "修改付费权限人员",
                Description = "修改付费权限人员，Value如果为All，则默认为所有人员可以修改付费，多项时采用英文逗号分隔开，获取登录账号,存在的账号可以修改付费",
            });
            if (payPermission == "All")
            {
                return true;
            }

            // Only the whole value is trimmed and names are compared exactly, so with "a1, b2" the
            // second entry is " b2" with its leading space.
            var payUserName = payPermission.Trim().Split(',');
            // The current account is looked up by UserGuid to get the UserName compared against
            // the list.
            var loginUser = ServiceManagerFactory.CreateUserManagementService(UserGuid).GetUserById(UserGuid);
            return payUserName.Contains(loginUser.UserName);
        }

        /// <summary>
        /// Wraps a registration as a PaymentModel and attaches any payment already made for it as
        /// DuplicatedPayment; Create uses this to detect an already-paid supply number.
        /// </summary>
        private PaymentModel GetPaymentModel(RegistrationDTO registDto)
        {
            PaymentModel model = new PaymentModel();

            var registModel = ModelTransfer.RegistrationTransfer(registDto);
            model.Registration = registModel;
            model.RegistrationId = registModel.Id;

            try
            {
                // A NotFoundException here means no payment yet; DuplicatedPayment then stays
                // null, which Create treats as not paid.
                var paymentDtoToEdit = ServiceManagerFactory.CreatePaymentService(UserGuid).GetPayment(registDto.Id);

                model.Count = paymentDtoToEdit.Count;

                PaymentModel payment = new PaymentModel();
                // A payment without a RegistrationDto becomes an empty PaymentModel, yet
                // DuplicatedPayment is still non-null, so Create still treats the registration as
                // paid.
                if (paymentDtoToEdit.RegistrationDto != null)
                {
                    payment = ModelTransfer.PaymentTransfer(paymentDtoToEdit);
                }
                model.DuplicatedPayment = payment;
            }
            catch (NotFoundException)
            {
            }

            return model;
        }

        /// <summary>
        /// Builds the history panel list from the plasmas GetPlasmas returns for crteria with the
        /// PayLastCount setting as count; the ViewBag name says three, but the count is whatever
        /// the setting holds.
        /// </summary>
        private List<PlasmaModel> PlasmaModels(string crteria)
        {
            // The setting key is passed as the enum's description text, not its name.
            int count = ServiceManagerFactory.CreateSettingService(UserGuid).GetIntValue(SettingKeyEnum.PayLastCount.ToDescription());
            IList<PlasmaDTO> list = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasmas(crteria, count);
            var plasmaList = new List<PlasmaModel>();
            foreach (var item in list)
            {
                plasmaList.Add(ModelTransfer.PlasmaTransfer(item, true));
            }
            return plasmaList;
        }
        /// <summary>
        /// Shows a payment
        /// </summary>
        /// <param name="Id">Payment Id</param>
        /// <param name="CollectedVolume"></param>
        /// <param name="supplyNum">Supply number</param>
        /// <returns></returns>
        public ActionResult View(Guid Id, float CollectedVolume, string supplyNum, bool autoPrintInPaid = false)
        {
            var configurationList = ServiceManagerFactory.CreateConfigurationService(UserGuid).GetConfiguratuinByGroup(ConfigurationGroupEnum.ExtendItem.ToString());

            ViewBag.ExtendFee1 = configurationList.Where(e => e.Value == "ExtendFee1").FirstOrDefault()?.Text;
            ViewBag.ExtendFee2 = configurationList.Where(e => e.Value == "ExtendFee2").FirstOrDefault()?.Text;
            ViewBag.ExtendFee3 = configurationList.Where(e => e.Value == "ExtendFee3").FirstOrDefault()?.Text;

            var isShowPlasmasHistory = ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.IsShowPlasmasHistory);
            try
            {
                // Loads the same data as the Edit GET, and a NotFoundException from any lookup
                // here also redirects to Index.
                var paymentDto = ServiceManagerFactory.CreatePaymentService(UserGuid).GetPaymentById(Id);
                var registDto = ServiceManagerFactory.CreateRegistrationService(UserGuid).GetRegistration(paymentDto.RegistrationId, false);

                var day = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasmaDaySinceLastTimeForPayment(paymentDto.RegistrationDto.Archive.Id);
                ViewBag.DaysSinceLastTime = day == 0 ? "该浆员今天首次献浆" : string.Format("该浆员距离上一次献浆天数间隔为【{0}】天", day);
                if (isShowPlasmasHistory)
                {
                    ViewBag.LastThreePlasmasInfo = PlasmaModels(paymentDto.RegistrationDto.SupplyNum);
                }
                
                var payment = ModelTransfer.PaymentTransfer(paymentDto);
                // Unlike Edit, Id is not copied into the model, so this read-only page's model
                // carries no payment Id.
                var paymentModel = new PaymentModel
                {
                    LostIncome = payment.LostIncome,
                    TransportFee = payment.TransportFee,
                    Awarded = payment.Awarded,
                    Awarded2 = payment.Awarded2,
                    TotalFee = payment.TotalFee,
                    Archive = payment.Archive,
                    RegistrationId = registDto.Id,
                    Registration = payment.Registration,
                    CollectedVolume = CollectedVolume,
                    FindIndex = payment.FindIndex + 1,
                    Created = payment.Created,
                    VaccineSubvention = payment.VaccineSubvention,
                    SaveToEdit = autoPrintInPaid,
                    ExtendFee1 = payment.ExtendFee1,
                    ExtendFee2 = payment.ExtendFee2,
                    ExtendFee3 = payment.ExtendFee3,
                    IsOnlinePaid = payment.IsOnlinePaid,
                };
                if (ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.IsShowLastPlasmaType))
                {
                    var lastTwoPlasmaDtos = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetLastTwoPlasmasBySupplyNum(supplyNum);
                    var LastPlasma = lastTwoPlasmaDtos.LastPlasma;
                    if (LastPlasma != null)
                    {
                        paymentModel.LastPlasmaType = LastPlasma.PlasmaType;
                        paymentModel.LastSupplySn = LastPlasma.SupplySn;
                    }
                }
                // As in Edit, a missing plasma only leaves Nurse empty.
                try
                {
                    var plasma = ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasma(supplyNum);
                    paymentModel.Nurse = plasma.Creator;
                }
                catch (Exception) { }

                ViewBag.IsChartered = registDto.Chartered;

                return View(paymentModel);
            }
            catch (NotFoundException)
            {
                return RedirectToAction("Index");
            }

        }

        public override string ViewPower
        {
            get { return "Payment"; }
        }
    }
}
