/*
 * Packs plasma bags and blood samples into boxes, and lists, shows, edits, creates and empties
 * those boxes. Package finds the scanned item, picks a target box for the operator's department,
 * type and year, runs the checks the settings turn on, and then puts the item in. When no box has
 * room, it hands an unsaved PackageDisplayModel through TempData["PrePackage"] to PrePackage. With
 * CallingType.Create, PrePackage generates a box number, saves the box and calls Package again to
 * place that first item. Messages cross redirects in TempData under "PackagingError" and
 * "PackagingInfo". IsRevisit "1" switches every action from plasma to sample mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using CALNELIA.DTO;
using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.DTO.Plasma.PlasmaStorage;
using CALNELIA.DTO.Plasma.SysOptionLog;
using CALNELIA.Redis;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;
using CALNELIA.Web.Areas.Collecting.Models;
using CALNELIA.Web.Areas.PlasmaStorageMgmt.Models;
using CALNELIA.Web.Areas.Regist.Models;
using CALNELIA.Web.Areas.Sampling.Models;
using CALNELIA.Web.Models;
using Newtonsoft.Json;

namespace CALNELIA.Web.Areas.PlasmaStorageMgmt.Controllers
{
	/// <summary>
	/// Controller for the packaging screens. ViewPower names it "Packaging" for the base
	/// controller, and its actions share the _canUnpackagePlasma flag and the static _locker.
	/// </summary>
	public class PackagingController : WeighingBaseController
	{
		/// <summary>
		/// Whether removing items from a box is allowed. The constructor gives it a value in both
		/// its try and catch paths, so the later .Value reads cannot throw.
		/// </summary>
		private bool? _canUnpackagePlasma;

		/// <summary>
		/// Reads the "CanUnpackagePlasma" setting once for each controller instance, using
		/// Guid.Empty rather than a user id.
		/// </summary>
		public PackagingController()
		{
			try
			{
                // The field is still null at this point in the constructor, so the setting is
                // always read here.
                if (!_canUnpackagePlasma.HasValue)
                    _canUnpackagePlasma =
                        bool.Parse(Service.ServiceManagerFactory.CreateSettingService(Guid.Empty)
                            .GetStringValue("CanUnpackagePlasma"));
            }
            catch (Exception)
            {
                // Any failure falls back to false, so unpackaging stays disabled. This covers a
                // failing setting lookup and text that bool.Parse rejects, such as "1" or "yes";
                // "True" and "false" parse in any letter case.
                _canUnpackagePlasma = false;
            }
		}

		#region property

		public override string ViewPower => "Packaging";

		#endregion

		#region Action

		public ActionResult Index(PackageQueryModel query)
		{
            // The list page does not offer a package-type filter; the type is chosen below from
            // IsRevisit instead.
            query.showPackageType = false;
            // The box-label print control appears only when the ShowPrintBoxLabel setting is on;
            // otherwise the flag is left as the model binder set it.
            if (Service.ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.ShowPrintBoxLabel)) {
                query.ShowPrintBoxLabel = true;
            }
           
            try
			{
				var packagingService = Service.ServiceManagerFactory.CreatePackagingService(UserGuid);
				var total = 0;
				IList<PackageDTO> packages = null;
                // The flag can arrive as a raw request value or bound into the query model. Either
                // one being "1" selects sample boxes, and both copies are then normalised so the
                // view and paging links agree.
                ViewBag.IsRevisit = string.IsNullOrEmpty(Request["IsRevisit"]) ? "0" : Request["IsRevisit"];
                if (ViewBag.IsRevisit == "1" || query.IsRevisit == "1") {
                    ViewBag.IsRevisit = "1";
                    query.IsRevisit = "1";
                    // Loads one page of sample boxes (Offset/Limit) and reports the full match
                    // count in total for the pager.
                    packages = packagingService.GetPackages(query.From, query.To, query.Offset, query.Limit, out total,
                    query.PlasmaSupplySn, query.BoxNo, query.PackageUnCheckValue, null, false, WarehouseOutTypeEnum.Sample);
                }
                else {
                    ViewBag.IsRevisit = "0";
                    query.IsRevisit = "0";
                    // The same query for plasma boxes; only the WarehouseOutTypeEnum argument
                    // differs from the branch above.
                    packages = packagingService.GetPackages(query.From, query.To, query.Offset, query.Limit, out total,
                    query.PlasmaSupplySn, query.BoxNo, query.PackageUnCheckValue, null, false, WarehouseOutTypeEnum.Plasma);
                }

                var models = new List<PackageModel>(packages.Count);

                foreach (var package in packages)
                {
                    models.Add(ModelTransfer.PackageTransfer(package));
                }

                // Total comes from the service's out parameter, not from packages.Count, so the
                // pager reflects every match and not just this page.
                query.Total = total;

                // Sorting newest-first happens after paging, so it orders only the rows on the
                // current page.
                models = models.OrderByDescending(d => d.Created).ToList();

                ViewBag.Packages = models;
                ViewBag.QueryModel = query;
                // ErrorMsg is the message PrePackage leaves when the operator has no department
                // code.
                ViewBag.ErrorMsg = TempData["ErrorMsg"];
            }
            catch (NotFoundException e)
            {
                if (e.Contains("package"))
                {
                    query.BoxNo = null;
                    TempData["PackagingError"] = "查询不到此箱";
                }
                if (e.Contains("plasma"))
                {
                    query.PlasmaSupplySn = null;
                    TempData["PackagingError"] = "查询不到此供浆流水号";
                }

                return Index(new PackageQueryModel()
                {
                    From = query.From,
                    To = query.To,
                });
            }

			// The view name is given explicitly because Package and OnCreate call Index directly.
			// Without it, MVC would look for a view named after their action instead.
			return View("Index");
		}

		/// <summary>
		/// Shows one box with its contents in the PrePackage view in edit mode. The plasmaId or
		/// BloodSampleId argument picks which item's details are highlighted.
		/// </summary>
		public ActionResult EditPackage(Guid packageId, Guid? plasmaId, Guid? BloodSampleId, string IsRevisit)
		{
			// An empty id means there is no box yet, so the user is sent to the blank new-box form
			// in the same mode.
			if (packageId.Equals(Guid.Empty))
			{
				return RedirectToAction("PrePackage", new { IsRevisit = IsRevisit });
			}

			// Loads the box through the packaging service by its id.
			var packagingService = Service.ServiceManagerFactory.CreatePackagingService(UserGuid);
			var package = packagingService.GetPackage(packageId);
			var model = new PackageDisplayModel();

			if (package.Type == WarehouseOutTypeEnum.Plasma)
			{
				var plasmas = package.Plasma;
				// With no item chosen, the first plasma in the box becomes the current one; an
				// empty box leaves plasmaId null.
				if (!plasmaId.HasValue && plasmas != null && plasmas.Count != 0)
				{
					var firstPlasma = plasmas.FirstOrDefault();
					if (firstPlasma != null) plasmaId = firstPlasma.Id;
				}

				// The plasma list is passed and the sample list is null, so the display model is
				// built in plasma form.
				model = ModelTransfer.PackageTransfer(package, plasmaId, null, plasmas, null);

				if (plasmaId.HasValue)
				{
					// ShowReturn is cleared on the current plasma's archive before that archive is
					// placed in ViewBag for the view.
					model.CurrentPlasma.Registration.Archive.ShowReturn = false;
					ViewBag.Archive = model.CurrentPlasma.Registration.Archive;
				}
				else
				{
					// An empty box still needs an ArchiveModel in ViewBag, so a blank one is
					// supplied.
					ViewBag.Archive = new ArchiveModel();
				}
			}
			else
			{
				var samples = package.BloodSamples;
				// Sample boxes follow the same rule: the first sample becomes current when none is
				// chosen.
				if (!BloodSampleId.HasValue && samples != null && samples.Count != 0)
				{
					var firstSample = samples.FirstOrDefault();
					if (firstSample != null) BloodSampleId = firstSample.Id;
				}

				model = ModelTransfer.PackageTransfer(package, plasmaId, BloodSampleId, null, samples);

				if (BloodSampleId.HasValue)
				{
					model.CurrentBloodSample.Archive.ShowReturn = false;
					ViewBag.Archive = model.CurrentBloodSample.Archive;
				}
				else
				{
					ViewBag.Archive = new ArchiveModel();
				}
			}

			// Marks the model as an edit so that posting the form goes through PrePackage's
			// EditPackage branch rather than creating a box.
			model.CallingTypeType = CallingType.Edit;
			model.Type = package.Type;
			ViewBag.IsRevisit = IsRevisit;

			// Package writes the plasma prompt "please enter serial number" when nothing was
			// scanned and IsRevisit is not "1". For a sample box, this swaps it for the
			// sample-number prompt.
			if (TempData["PackagingError"]?.ToString() == "请输入流水号")
			{
				if (model.Type == WarehouseOutTypeEnum.Sample)
				{
					TempData["PackagingError"] = "请输入血样编号";
				}
			}

			ViewBag.CanUnpackagePlasma = _canUnpackagePlasma.Value;
			return View("PrePackage", model);
		}

		/// <summary>
		/// Serves three cases. It shows a blank form for a new box, creates a box when
		/// CallingTypeType is Create, and saves an edited box otherwise; after a create, the first
		/// item is placed by calling Package directly.
		/// </summary>
		public ActionResult PrePackage(PackageDisplayModel package)
		{
			var isRevisit = string.IsNullOrEmpty(Request["IsRevisit"]) ? "0" : Request["IsRevisit"];
			ViewBag.IsRevisit = isRevisit;

			// Remembers whether binding produced no model, because only then may the unsaved model
			// from TempData["PrePackage"] replace it.
			var isEmptyModel = false;
			if (package == null)
			{
				isEmptyModel = true;
				package = new PackageDisplayModel();
			}
			// Revisit mode always works on blood samples, whatever the posted model says.
			if (isRevisit == "1")
			{
				package.IsSample = true;
			}

			if (!package.IsSample)
			{
				// Restores the model that Package or OnCreate left in TempData when no model was
				// bound.
				if (TempData["PrePackage"] != null & isEmptyModel)
				{
					package = TempData["PrePackage"] as PackageDisplayModel;
				}
				// A model carrying only SupplySn and an empty Plasmas list gets its plasma looked
				// up by that serial number and added. A null list is left untouched.
				if (package.Plasmas != null && package.Plasmas.Count() == 0)
				{
					var plasma = Service.ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasma(package.SupplySn);
					package.Plasmas.Add(ModelTransfer.PlasmaTransfer(plasma));
				}
			}
			else
			{
				if (TempData["PrePackage"] != null & isEmptyModel)
				{
					package = TempData["PrePackage"] as PackageDisplayModel;
				}
				// The sample counterpart: an empty BloodSamples list is filled by looking up
				// SampleNum.
				if (package.BloodSamples != null && package.BloodSamples.Count() == 0)
				{
					var sample = Service.ServiceManagerFactory.CreateSamplingService(UserGuid).GetSample(package.SampleNum);
					package.BloodSamples.Add(ModelTransfer.BloodSampleTransfer(sample));
				}
			}

			// && binds tighter than ||, so this is "no model, or an unsaved box that is not a
			// create request". Either way a fresh form is returned, with the service's default
			// capacity in ItemNum, empty item lists and the current time.
			if (package == null || package.Id.Equals(Guid.Empty) && package.CallingTypeType != CallingType.Create)
			{
				var service = Service.ServiceManagerFactory.CreatePackagingService(UserGuid);
				package = new PackageDisplayModel();
				ViewBag.Archive = new ArchiveModel();
				package.Plasmas = new List<PlasmaModel>();
				package.ItemNum = service.ItemNum();
				package.BloodSamples = new List<BloodSampleModel>();
				package.DateCollected = DateTime.Now;
				if (isRevisit == "1")
				{
					package.Type = WarehouseOutTypeEnum.Sample;
					package.IsSample = true;
				}
				return View("PrePackage", package);
			}

			// Box numbers and box lookups are keyed by the operator's department code, so an
			// operator without one is sent back to Index with ErrorMsg set.
			if (string.IsNullOrEmpty(User.User.DeptCode))
			{
				TempData["ErrorMsg"] = "添加失败，该操作员未分配部门，不能进行包装操作";
				return RedirectToAction("Index", new { IsRevisit = isRevisit });
			}

			// CountWeight is the sum of the reweighed volumes; for example, bags of 0.60 and 0.58
			// give 1.18.
			if (package.Plasmas != null && package.Plasmas.Count > 0)
			{
				package.CountWeight = package.Plasmas.Sum(d => d.ReweightVolume);
				if (!package.CurrentPlasmaId.HasValue)
				{
					// Without a chosen plasma, the last one that has a real (non-empty) id becomes
					// current.
					var lastPlasma = package.Plasmas.LastOrDefault(d => !d.Id.Equals(Guid.Empty));
					if (lastPlasma != null) package.CurrentPlasmaId = lastPlasma.Id;
				}
			}

			try
			{
				// The cast selects the PackageModel overload of PackageTransfer to build the DTO
				// that is saved.
				var packageDto = ModelTransfer.PackageTransfer((PackageModel)package);
				var packagingService = Service.ServiceManagerFactory.CreatePackagingService(UserGuid);
				var settingService = Service.ServiceManagerFactory.CreateSettingService(UserGuid);

				if (package.CallingTypeType == CallingType.Create)
				{
					// The WGPackageBoxNo setting chooses between two box-number layouts, and the
					// layout changes both the prefix and the padding width.
					var useWGBoxNo = settingService.GetBoolValue(SettingKeyEnum.WGPackageBoxNo);
					var boxNoPrefix = "";
					if (package.IsSample)
					{
						// The default prefix is the department code, the short name of the plasma
						// type, and the last two digits of the first item's creation year;
						// Substring(2, 2) takes those digits from the four-digit year. A null
						// BloodSamples list or an empty one throws here.
						boxNoPrefix = User.User.DeptCode + ((PlasmaTypeShortNameEnum)package.PlasmaType).ToString() + package.BloodSamples.FirstOrDefault().Created.Year.ToString().Substring(2, 2);
						packageDto.Type = WarehouseOutTypeEnum.Sample;
					}
					else
					{
						boxNoPrefix = User.User.DeptCode + ((PlasmaTypeShortNameEnum)package.PlasmaType).ToString() + package.Plasmas.FirstOrDefault().Created.Year.ToString().Substring(2, 2);
						packageDto.Type = WarehouseOutTypeEnum.Plasma;
					}
					if (useWGBoxNo)
					{
						// The WG layout puts the current year before the type short name and uses
						// the WGPlasmaTypeShortNameEnum names, so it ignores the item's own year.
						boxNoPrefix = User.User.DeptCode + DateTime.Now.Year.ToString().Substring(2, 2) + ((WGPlasmaTypeShortNameEnum)package.PlasmaType).ToString();
					}

					// Reads the revisit box-number rule, passing a default SettingDTO whose value
					// is "Other". "Other", or a blank value, keeps the prefix-and-index numbering
					// below.
					var revisitBoxNoRule = settingService.GetStringValue(SettingKeyEnum.RevisitSampleBoxNoRule.ToString(), new SettingDTO()
					{
						Description = "回访血样箱子编号方案",
						Key = SettingKeyEnum.RevisitSampleBoxNoRule.ToString(),
						Value = "Other",
						Type = SettingTypeEnum.System,
						Title = SettingKeyEnum.RevisitSampleBoxNoRule.ToDescription()
					});

					if (package.IsSample && !string.IsNullOrWhiteSpace(revisitBoxNoRule) && revisitBoxNoRule != "Other")
					{
						// The rule is "template,period". The template is the text before the first
						// comma and the period is the text after the last comma.
						var template = revisitBoxNoRule.Split(',').FirstOrDefault();
						var period = revisitBoxNoRule.Split(',').LastOrDefault();
						// The rule is rejected when it has no comma, an empty template or an empty
						// period. This is a plain Exception rather than a NotFoundException, so
						// the catch below does not handle it and it leaves the action.
						if (!(revisitBoxNoRule.Contains(',') && !string.IsNullOrWhiteSpace(template)) || string.IsNullOrWhiteSpace(period))
						{
							throw new Exception(string.Format("配置内容异常，请检查配置：{0} 格式是否正确", SettingKeyEnum.RevisitSampleBoxNoRule.ToDescription()));
						}

						var serialNum = 0;
						// The period letter, in either case, picks the CacheHelper counter kept
						// for a yearly, monthly or daily sequence under its own key. Any other
						// letter leaves serialNum at 0, which fills the template's # run with
						// zeros.
						switch (period)
						{
							case "y":
							case "Y":
								serialNum = (int)CacheHelper.GetInstance().GetAutoAnnualIncrease("RevisitPackageBoxSerialNum", DatabaseIndexEnum.SerialNumber);
								break;
							case "m":
							case "M":
								serialNum = (int)CacheHelper.GetInstance().GetAutoMonthlyIncrease("RevisitPackageBoxMonthSerialNum", DatabaseIndexEnum.SerialNumber);
								break;
							case "d":
							case "D":
								serialNum = (int)CacheHelper.GetInstance().GetAutoDailyIncrease("RevisitPackageBoxDailySerialNum", DatabaseIndexEnum.SerialNumber);
								break;
						}
						// Fills the template's # run with the serial number and its date pattern
						// with today's date.
						packageDto.BoxNo = GetRegexTempletNum(template, serialNum);
					}
					else
					{
						// For example, with prefix "D1N" and index 7 this gives "D1N0007", or
						// "D1N000007" under the WG layout. The D format is a minimum width, so
						// 12345 still prints as "D1N12345".
						packageDto.BoxNo = boxNoPrefix + (useWGBoxNo
							? string.Format("{0:D6}", packagingService.GetBoxIndex(boxNoPrefix))
							: string.Format("{0:D4}", packagingService.GetBoxIndex(boxNoPrefix)));
					}

					// Package and OnCreate set Created to now for items of the current year, and
					// otherwise to the last second of the item's year. That keeps the box in the
					// item's year, which the year checks in Package compare against.
					packageDto.Created = package.Created;
					// Saves the new box first, so its id exists when the first item is placed in
					// it.
					var createdPackage = packagingService.CreateEditPackage(packageDto);

					if (package.IsSample)
					{
						var firstSample = package.BloodSamples?.FirstOrDefault();
						// Calls Package directly rather than redirecting, so the item that
						// triggered the new box is boxed in this same request; Package ends with
						// its own redirect to EditPackage.
						return Package(null, firstSample != null ? firstSample.SampleNum : package.SampleNum, createdPackage.Id, isRevisit);
					}

					var firstPlasma = package.Plasmas?.FirstOrDefault();
					return Package(firstPlasma != null ? firstPlasma.SupplySn : package.SupplySn, null, createdPackage.Id, isRevisit);
				}

				// Edit path: saves the changes, then reloads the box's current contents by box
				// number so the view shows what is actually stored.
				var editedPackage = packagingService.EditPackage(packageDto);
				var model = new PackageDisplayModel();
				if (package.IsSample)
				{
					var samples = packagingService.GetBloodSampleInBoxNo(package.BoxNo);
					model = ModelTransfer.PackageTransfer(editedPackage, package.CurrentPlasmaId, package.CurrentBloodSampleId, null, samples);
				}
				else
				{
					var plasmas = packagingService.GetPlasmaInBoxNo(package.BoxNo);
					model = ModelTransfer.PackageTransfer(editedPackage, package.CurrentPlasmaId, package.CurrentBloodSampleId, plasmas, null);
				}

				// Only a current plasma's archive is shown; sample boxes always get a blank
				// ArchiveModel here.
				if (model.CurrentPlasmaId.HasValue)
				{
					ViewBag.Archive = model.CurrentPlasma.Registration.Archive;
				}
				else
				{
					ViewBag.Archive = new ArchiveModel();
				}

				model.CallingTypeType = CallingType.Edit;
				ViewBag.CanUnpackagePlasma = _canUnpackagePlasma.Value;
				return View("PrePackage", model);
			}
			catch (NotFoundException)
			{
				ViewBag.ErrorMsg = "找不到对应血浆";
				return View("PrePackage", package);
			}
		}

		/// <summary>
		/// Starting a box always goes through PrePackage's blank-form case.
		/// </summary>
		public ActionResult Create()
		{
			return RedirectToAction("PrePackage");
		}

		/// <summary>
		/// 移出操作
		/// </summary>
		/// <param name="plasmaId">血浆编号</param>
		/// <param name="packageId">箱号</param>
		/// <returns></returns>
		public ActionResult UnPackage(Guid plasmaId, Guid packageId, Guid BloodSampleId, string IsRevisit)
		{
            // When the setting is off, nothing is removed and the user simply returns to the box.
            if (_canUnpackagePlasma == true) { 
                var IsPlasma = true;
                var psi = Service.ServiceManagerFactory.CreatePackagingService(UserGuid);
                // The item type follows whichever id is non-empty, with the plasma id checked
                // first. If both are empty, the plasma path runs with an empty id.
                if(plasmaId != Guid.Empty)
                {
                    IsPlasma = true;
                }
                else
                if (BloodSampleId != Guid.Empty)
                {
                    IsPlasma = false;
                }

                try
                {
                    if (IsPlasma)
                    {
                        // The plasma is read before removal so the log can record its packing
                        // details both before and after the change.
                        var pt = Service.ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasma(plasmaId);

                        // A false result means the removal did not happen. The message offered is
                        // that the plasma does not exist or the box has already left the
                        // warehouse.
                        var result = psi.UnPackage(plasmaId, packageId);

                        if (!result)
                        {
                            TempData["PackagingError"] = "无法删除，血浆不存在或箱子已出库";
                        }
                        else
                        {
                            // Logging sits in its own try, so a logging failure is written to Log
                            // and does not undo or mask a removal that has already succeeded.
                            try
                            {
                                var sysService = Service.ServiceManagerFactory.CreateSysOptionLogService(UserGuid);
                                var sysModel = sysService.GetLogOptionDto(SysOptionLogTypeEnum.Insert);
                                // The box is reloaded after the removal, so the count in the log
                                // is the number of bags left.
                                var _package = psi.GetPackage(packageId);
                                var outPlasmaInfo = Service.ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasma(plasmaId);
                                var des = "";
                                // Without a checked test result, the log notes that there is no
                                // test information; otherwise it adds the result, the status and
                                // the test time.
                                if (pt.TestResult == TestValidationResultEnum.NotChecked|| !pt.BloodTestResultId.HasValue)
                                {
                                    des = "，该血浆暂无检验信息";
                                }
                                else
                                {
                                    des = $"，该血浆检验结果为{pt.TestResult.ToDescription()},血浆状态：{pt.BloodStatus.ToDescription()},检验时间：{pt.BloodTestResult.DateCollected}";
                                }
                                // The log shows the "after" fields as the literal "空" (empty) when
                                // removal cleared them.
                                sysModel.LogContent =
                                    $"账号{User.UserName}在{DateTime.Now.ToString()}新建了血浆移出包装，装箱信息【箱子编号：{_package.BoxNo}，移出后箱子血袋总数量：{_package.Plasma.Count()}，供浆流水号：{pt.SupplySn}，移出前血浆信息（冻存编号：{pt.PackNum}，装箱序号：{pt.PackageOrderNum}，包装人：{pt.Packer}，包装时间：{pt.PackDate}{des}）移出后血浆信息（冻存编号：{(string.IsNullOrEmpty(outPlasmaInfo.PackNum) ? "空" : outPlasmaInfo.PackNum)}，装箱序号：{outPlasmaInfo.PackageOrderNum?.ToString()??"空"}，包装人：{(string.IsNullOrEmpty(outPlasmaInfo.Packer) ? "空" : outPlasmaInfo.Packer)}，包装时间：{outPlasmaInfo.PackDate?.ToString()??"空"}）】";
                                sysService.CreateSysOptionLog(sysModel);
                            }
                            catch (Exception ex)
                            {
                                Log.Error("血浆移出操作日志记录失败:" + ex.Message);
                            }
                        }
                    }
                    else
                    {

                        var st = Service.ServiceManagerFactory.CreateSamplingService(UserGuid).GetSample(BloodSampleId);

                        // The sample path mirrors the plasma path, using the sample-specific
                        // removal call.
                        var result = psi.UnPackageInBloodSampleId(BloodSampleId, packageId);

                        if (!result)
                        {
                            TempData["PackagingError"] = "无法删除，血样不存在或箱子已出库";
                        }
                        else
                        {
                            try
                            {
                                var sysService = Service.ServiceManagerFactory.CreateSysOptionLogService(UserGuid);
                                var sysModel = sysService.GetLogOptionDto(SysOptionLogTypeEnum.Insert);
                                var _package = psi.GetPackage(packageId, false);
                                var deInfo = Service.ServiceManagerFactory.CreateSamplingService(UserGuid).GetSample(BloodSampleId);
                                sysModel.LogContent =
                                    $"账号{User.UserName}在{DateTime.Now.ToString()}新建了血样移出包装，装箱信息【箱子编号：{_package.BoxNo}，移出后箱子血样总数量：{_package.BloodSamples.Count()}，供浆流水号：{st.SampleNum}，移出前血样信息：冻存编号：{st.PackNum}，装箱序号：{st.PackageOrderNum}，包装人：{st.Packer}，包装时间：{st.PackDate}；移出后血样信息：冻存编号：{(string.IsNullOrEmpty(deInfo.PackNum) ? "空" : deInfo.PackNum)}，装箱序号：{deInfo.PackageOrderNum?.ToString() ?? "空"}，包装人：{(string.IsNullOrEmpty(deInfo.Packer) ? "空" : deInfo.Packer)}，包装时间：{deInfo.PackDate?.ToString() ?? "空"}】";
                                sysService.CreateSysOptionLog(sysModel);
                            }
                            catch (Exception ex)
                            {
                                Log.Error("血浆移出操作日志记录失败:" + ex.Message);
                            }
                        }
                    }
                }
                catch (NotFoundException e)
                {
                    // Only a missing plasma is turned into a message; any other NotFoundException
                    // is rethrown.
                    if (e.Contains("plasma"))
                    {
                        TempData["PackagingError"] = "添加失败，血浆不存在";
                        return RedirectToAction("EditPackage", new { packageId, IsRevisit });
                    }

                    throw e;
                }
            }
            
            return RedirectToAction("EditPackage", new{packageId = packageId, IsRevisit = IsRevisit });
		}

		/// <summary>
		/// 包装操作
		/// </summary>
		/// <param name="plasmaSupplySn"></param>
		/// <param name="packageId"></param>
		/// <returns></returns>
		public ActionResult Package(string plasmaSupplySn,string sampleNum, Guid packageId,string IsRevisit)
		{
            ViewBag.IsRevisit = IsRevisit;
            // The static lock serialises every Package call in this process. Choosing a box,
            // checking whether it is full and putting the item in therefore cannot interleave with
            // another request on this server.
            lock (_locker)
            {
                plasmaSupplySn = plasmaSupplySn?.Trim();
                sampleNum = sampleNum?.Trim();
                // When CheckCurrentMonth is on (its default value is "false"), a chosen box
                // created in a month other than the current one is swapped for another box.
                var CheckCurrentMonth = Service.ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.CheckCurrentMonth, new SettingDTO()
                {
                    Key = SettingKeyEnum.CheckCurrentMonth.ToString(),
                    Value = "false",
                    Type = SettingTypeEnum.Other,
                    Title = "入箱操作跨月限制",
                    Description = SettingKeyEnum.CheckCurrentMonth.ToDescription()
                });
                // flag and flag2 control the untested and failed-test checks that apply only at
                // the plasma station. notCheckNotInBox enforces both checks everywhere.
                var flag = Service.ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.UnCheckWillInBox);
                var flag2 = Service.ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.CheckResultsIfNormalTwo);
                var notCheckNotInBox = Service.ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.NotCheckNotInBox);

                var packagingService = Service.ServiceManagerFactory.CreatePackagingService(UserGuid);
                var IsPlasma = true;
                var p = new PlasmaDTO();
                var s = new BloodSampleDTO();

                try
                {
                    // A supply serial number takes precedence over a sample number. If neither was
                    // given, the user goes back to the box with a prompt that matches the mode.
                    if (plasmaSupplySn != null && plasmaSupplySn.Trim() != "")
                    {
                        IsPlasma = true;
                        p = Service.ServiceManagerFactory.CreatePlasmaService(UserGuid).GetPlasma(plasmaSupplySn);
                    }
                    else if (sampleNum != null && sampleNum.Trim() != "")
                    {
                        IsPlasma = false;
                        s = Service.ServiceManagerFactory.CreateSamplingService(UserGuid).GetSample(sampleNum);
                    }
                    else
                    {
                        if (IsRevisit == "1")
                        {
                            TempData["PackagingError"] = "请输入血样编号";
                        }
                        else
                        {
                            TempData["PackagingError"] = "请输入流水号";
                        }
                        return RedirectToAction("EditPackage", new { packageId, IsRevisit = IsRevisit });
                    }

                    PackageDTO pa;
                    // With no box chosen, the latest not-checked box is used for this item type,
                    // the operator's department and the item's creation date.
                    if (packageId.Equals(Guid.Empty))
                    {
                        if (IsPlasma)
                        {
                            pa = packagingService.GetLastestPackageInType(p.PlasmaType, User.User.DeptCode, p.Created, WarehouseOutTypeEnum.Plasma, isNotchecked: true);
                        }
                        else
                        {
                            pa = packagingService.GetLastestPackageInType(s.PlasmaType, User.User.DeptCode, s.Created, WarehouseOutTypeEnum.Sample, isNotchecked: true);
                        }
                    }
                    else
                    {
                        //手动选的箱子
                        pa = packagingService.GetPackage(packageId);
                        if (IsPlasma)
                        {
                            // && binds tighter than ||. The chosen box is replaced when its type
                            // differs, its creation year differs from the item's, or the month
                            // check is on and the box's month is not the current month. For
                            // example, a box made in month 3 with the check on is swapped in month
                            // 4.
                            var isNeedToChange = pa.Type != WarehouseOutTypeEnum.Plasma
                                || pa.Created.Year != p.Created.Year
                                || CheckCurrentMonth && pa.Created.Month != DateTime.Now.Month;

							if (isNeedToChange)
                            {
                                pa = packagingService.GetLastestPackageInType(p.PlasmaType, User.User.DeptCode, p.Created, WarehouseOutTypeEnum.Plasma, isNotchecked: true);
                            }
                        }
                        else
                        {
                            var isNeedToChange = pa.Type != WarehouseOutTypeEnum.Sample
                                || pa.Created.Year != s.Created.Year
                                || CheckCurrentMonth && pa.Created.Month != DateTime.Now.Month;
							if (isNeedToChange)
                            {
                                pa = packagingService.GetLastestPackageInType(s.PlasmaType, User.User.DeptCode, s.Created, WarehouseOutTypeEnum.Sample, isNotchecked: true);
                            }
                        }
                    }

                    // From here on, packageId names the box actually chosen, so every later
                    // redirect opens that box.
                    packageId = pa.Id;

                    #region 血浆
                    if (IsPlasma)
                    {
                        // These two settings apply only when the box is located at the plasma
                        // station: flag blocks untested plasma and flag2 blocks plasma that failed
                        // its test.
                        if (pa.BloodLocation == BloodLocationEnum.PlasmaStation)
                        {
                            if (p.TestResult == TestValidationResultEnum.NotChecked || !p.BloodTestResultId.HasValue)
                            {
                                if (flag)
                                {
                                    TempData["PackagingError"] = "血浆检验未检查，无法包装";
                                    return RedirectToAction("EditPackage", new { packageId, IsRevisit = IsRevisit });
                                }
                            }
                            else if (p.TestResult != TestValidationResultEnum.Qualified)
                            {
                                if (flag2)
                                {
                                    TempData["PackagingError"] = "血浆检验结果未通过，无法包装";
                                    return RedirectToAction("EditPackage", new { packageId, IsRevisit = IsRevisit });
                                }
                            }
                        }

                        //7.检验不通过不包装，不检验不包装
                        if (notCheckNotInBox)
                        {
                            // A plasma counts as untested when its result is NotChecked or it has
                            // no test-result id.
                            if (p.TestResult == TestValidationResultEnum.NotChecked || !p.BloodTestResultId.HasValue)
                            {
                                TempData["PackagingError"] = "血浆检验未检查，无法包装";
                                return RedirectToAction("EditPackage", new { packageId, IsRevisit = IsRevisit });
                            }
                            else if (p.TestResult != TestValidationResultEnum.Qualified)
                            {
                                TempData["PackagingError"] = "血浆检验结果未通过，无法包装";
                                return RedirectToAction("EditPackage", new { packageId, IsRevisit = IsRevisit });
                            }
                        }

                        // Only plasma whose status is Normal may be boxed.
                        if (p.BloodStatus != BloodStatusEnum.Normal)   //临时处理
                        {
                            TempData["PackagingError"] = "血浆状态异常，无法包装";
                            return RedirectToAction("EditPackage", new { packageId, IsRevisit = IsRevisit });
                        }
						
						// A reweighed volume below 0.01 counts as not reweighed; for example, 0 or
						// 0.005 is rejected.
						if (p.ReweightVolume < 0.01)
						{
							TempData["PackagingError"] = "添加失败，血浆未复称";
							return RedirectToAction("EditPackage", new { packageId, IsRevisit = IsRevisit });
						}
						// A plasma already in a box is not moved. The user is sent to the box it
						// is in, with that plasma selected.
						if (p.PackageId != null)
						{
							TempData["PackagingError"] = "添加失败，血浆已入此箱：" + p.Package.BoxNo;
							return RedirectToAction("EditPackage", new { packageId = p.PackageId.Value, plasmaId = p.Id, IsRevisit = IsRevisit });
						}

                        //3.免疫血漿，未检验/未通过检验的血浆不允许包装

                        if (p.Registration.Archive.TemplatePlasmaType != (int)PlasmaTypeEnum.Normal || p.Registration.Archive.PlasmaType != (int)PlasmaTypeEnum.Normal)
                        {
                            var unCheckWhenTMPack = ConfigHelper.UnCheckWhenTMPack;
                            //机采场需求 免疫血浆如果未检验包装时系统提示检验结果是否正常
                            if (Service.ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.CheckResultsIfNormal))
                            {
                                // With CheckResultsIfNormal on, the plasma is rejected when it has
                                // no result, or when its result is not Normal while that result's
                                // Status is Normal; && binds before ||.
                                if (!unCheckWhenTMPack && (p.BloodTestResult == null || p.BloodTestResult.Result != TestResultEnum.Normal && p.BloodTestResult.Status == AvailableOrNotEnum.Normal))
                                {
                                    TempData["PackagingError"] = "添加失败，免疫血浆未检验";
                                    return RedirectToAction("EditPackage", new { packageId, IsRevisit = IsRevisit });
                                }
                            }
                            else
                            {
                                // Without that setting, any missing or non-Normal result blocks
                                // immune plasma.
                                if (!unCheckWhenTMPack && (p.BloodTestResult == null || p.BloodTestResult.Result != TestResultEnum.Normal))
                                {
                                    TempData["PackagingError"] = "添加失败，免疫血浆未检验";
                                    return RedirectToAction("EditPackage", new { packageId, IsRevisit = IsRevisit });
                                }
                            }
                        }
                        // Refuses a plasma whose serial number already appears in the target box.
                        if (pa.Plasma.Any(d => d.SupplySn.Equals(plasmaSupplySn)))
                        {
                            TempData["PackagingError"] = "添加失败，血浆已入本箱";
                            return RedirectToAction("EditPackage", new { packageId, plasmaId = p.Id, IsRevisit = IsRevisit });
                        }
                    }
                    #endregion
                    #region 血样
                    else
                    {
						//5.血樣如果是已被拒收或尚未接收，則不能被包裝
						//SampleStateEnum sampleState = SampleStateEnum.NotReceived(未签收),SampleStateEnum.Received（已签收）,SampleStateEnum.Refused (已拒收),SampleStateEnum.NotSigned（签而不收）
						if (s.SampleState == SampleStateEnum.NotReceived)   //临时处理
						{
							TempData["PackagingError"] = "添加失败，该血样未接收";
							return RedirectToAction("EditPackage", new { packageId, IsRevisit = IsRevisit });
						}
						if (s.SampleState == SampleStateEnum.Refused)
						{
							TempData["PackagingError"] = "添加失败，该血样已被拒收";
							return RedirectToAction("EditPackage", new { packageId, IsRevisit = IsRevisit });
						}
						if (s.PackageId != null)
						{
							// Loads the box by packageId so its number can go into the message;
							// the redirect then opens the sample's own PackageId.
							s.Package = packagingService.GetPackage(packageId, false);
							TempData["PackagingError"] = "添加失败，血样已入此箱：" + s.Package.BoxNo;
							return RedirectToAction("EditPackage", new { packageId = s.PackageId.Value, plasmaId = Guid.Empty, BloodSampleId = s.Id, IsRevisit = IsRevisit });
						}

					}
                    #endregion

					// With AutoPrint on, the scanned number goes into TempData for the next page;
					// it is set again on the paths below that return early.
					var autoPrint = Service.ServiceManagerFactory.CreateSettingService(UserGuid).GetBoolValue(SettingKeyEnum.AutoPrint);

					if (autoPrint && IsPlasma)
					{
						TempData["AutoPrintInPackageSupplyNum"] = plasmaSupplySn;
                    }

                    var isPut = false;

                    var sysService = Service.ServiceManagerFactory.CreateSysOptionLogService(UserGuid);
                    var sysModel = sysService.GetLogOptionDto(SysOptionLogTypeEnum.Insert);

                    // The item goes into the chosen box only when that box belongs to the
                    // operator's department and has the same plasma type. Otherwise the latest
                    // matching box is looked up instead.
                    if (IsPlasma)
					{
						if (pa.PackAddressCode == User.User.DeptCode && pa.PlasmaType == p.PlasmaType)
						{
							// CheckFull decides fullness differently per installation, with a live
							// count, a Redis count or the loaded list. A full box triggers one
							// more lookup before a new box is proposed.
							var isfull = CheckFull(pa);
							if (isfull)
							{
								var pa2 = packagingService.GetLastestPackageInType(p.PlasmaType, User.User.DeptCode, p.Created, WarehouseOutTypeEnum.Plasma, isNotchecked: true);
								var isfull2 = CheckFull(pa2);
								if (isfull2)
								{
									// Both candidate boxes are full, so an unsaved one-plasma
									// model for a new box is built; PrePackage saves it once it is
									// confirmed with CallingType.Create.
									var model = new PackageDisplayModel
									{
										BoxNo = "",
										PlasmaType = p.PlasmaType,
										ItemNum = packagingService.ItemNum(),
										CountWeight = p.ReweightVolume,
										Created = p.Created.Year == DateTime.Now.Year ? DateTime.Now : Convert.ToDateTime(p.Created.Year + @"/12/31 23:59:59.000"),
										DateCollected = DateTime.Now,
										BloodLocation = p.BloodLocation,
										BloodStatus = p.BloodStatus,
										LastModified = p.Created.Year == DateTime.Now.Year ? DateTime.Now : Convert.ToDateTime(p.Created.Year + @"/12/31 23:59:59.000"),
										Plasmas = new List<PlasmaModel>(1),
										PackAddressCode = User.User.DeptCode,
										CurrentPlasmaId = p.Id,
                                        CallingTypeType = CallingType.Create,
                                        SupplySn = p.SupplySn,
                                        FirstPackOperator = User.User.Name,
                                        IsSample = false
                                    };

									model.Plasmas.Add(ModelTransfer.PlasmaTransfer(p));

									if (autoPrint)
									{
										TempData["AutoPrintInPackageSupplyNum"] = plasmaSupplySn;
									}

									// The model travels in TempData because PrePackage restores it
									// from there when no model was bound.
									TempData["PrePackage"] = model;
									return RedirectToAction("PrePackage", new { package = model, IsRevisit = IsRevisit });
								}

								TempData["PackagingInfo"] = "已移入现有空箱：" + pa2.BoxNo;

								packageId = pa2.Id;

                                // PutPlasmaInBox records the operator's name as the packer; a
                                // false return is reported below as "already in another box".
                                isPut = packagingService.PutPlasmaInBox(plasmaSupplySn, packageId, User.User.Name);

							}
							else
							{

								TempData["PackagingInfo"] = "已移入现有空箱：" + pa.BoxNo;

								// The chosen box still has room, so the plasma goes into it.
								isPut = packagingService.PutPlasmaInBox(plasmaSupplySn, packageId, User.User.Name);
							}
                            // The log entry re-reads the box so that the count, freeze number and
                            // order number are the ones just stored.
                            if (isPut)
                            {
                                var des = "";
                                if (p.TestResult == TestValidationResultEnum.NotChecked|| !p.BloodTestResultId.HasValue)
                                {
                                    des = "，该血浆暂无检验信息";
                                }
                                else
                                {
                                    des = $"，该血浆检验结果为{p.TestResult.ToDescription()},检验时间：{p.BloodTestResult.DateCollected}";
                                }
                                var package = packagingService.GetPackage(packageId);
                                var plasma = package.Plasma.FirstOrDefault(x => x.SupplySn == plasmaSupplySn);
                                sysModel.LogContent =
                                    $"账号{User.UserName}在{DateTime.Now.ToString()}新建了血浆装箱，装箱信息【箱子编号：{package.BoxNo}，箱子血袋总数量：{package.Plasma.Count()}，供浆流水号：{plasma.SupplySn}，冻存编号：{plasma.PackNum}，装箱序号：{plasma.PackageOrderNum}{des}】";
                                sysService.CreateSysOptionLog(sysModel);
                            }

                        }
						else
						{
							//新建箱子记录到TempData
							var pa2 = packagingService.GetLastestPackageInType(p.PlasmaType, User.User.DeptCode, p.Created, WarehouseOutTypeEnum.Plasma, isNotchecked: true);

							// In this branch and in the sample branches, a box is full only when
							// its item count equals ItemNum exactly; CheckFull is not used here.
							if (pa2.Plasma.Count == pa2.ItemNum)
							{
								var model = new PackageDisplayModel
								{
									BoxNo = "",
									PlasmaType = p.PlasmaType,
									ItemNum = packagingService.ItemNum(),
									CountWeight = p.ReweightVolume,
									Created = p.Created.Year == DateTime.Now.Year ? DateTime.Now : Convert.ToDateTime(p.Created.Year + @"/12/31 23:59:59.000"),
									DateCollected = DateTime.Now,
									BloodLocation = p.BloodLocation,
									BloodStatus = p.BloodStatus,
									LastModified = p.Created.Year == DateTime.Now.Year ? DateTime.Now : Convert.ToDateTime(p.Created.Year + @"/12/31 23:59:59.000"),
									Plasmas = new List<PlasmaModel>(1),
									PackAddressCode = User.User.DeptCode,
									CurrentPlasmaId = p.Id,
									CallingTypeType = CallingType.Create,
									SupplySn = p.SupplySn,
                                    FirstPackOperator = User.User.Name,
                                    IsSample = false
                                };

								model.Plasmas.Add(ModelTransfer.PlasmaTransfer(p));

								if (autoPrint)
								{
									TempData["AutoPrintInPackageSupplyNum"] = plasmaSupplySn;
								}

								TempData["PrePackage"] = model;
								return RedirectToAction("PrePackage", new { package = model, IsRevisit = IsRevisit });
							}
							TempData["PackagingInfo"] = "已移入现有空箱：" + pa2.BoxNo;

							packageId = pa2.Id;

							isPut = packagingService.PutPlasmaInBox(plasmaSupplySn, packageId, User.User.Name);
								
						}
						
					}
					else
					{
						//血樣
						if (pa.PackAddressCode == User.User.DeptCode && pa.PlasmaType == s.PlasmaType)
						{
							// Samples skip CheckFull and compare the loaded BloodSamples count
							// with ItemNum, for example 30 of 30.
							if (pa.BloodSamples.Count == pa.ItemNum)
							{
								var pa2 = packagingService.GetLastestPackageInType(s.PlasmaType, User.User.DeptCode, s.Created, WarehouseOutTypeEnum.Sample, isNotchecked: true);
								//已入满
								if (pa2.BloodSamples.Count == pa2.ItemNum)
								{
									var model = new PackageDisplayModel
									{
										BoxNo = "",
										PlasmaType = s.PlasmaType,
										ItemNum = packagingService.ItemNum(),
										Created = s.Created.Year == DateTime.Now.Year ? DateTime.Now : Convert.ToDateTime(s.Created.Year + @"/12/31 23:59:59.000"),
										DateCollected = DateTime.Now,
										LastModified = s.Created.Year == DateTime.Now.Year ? DateTime.Now : Convert.ToDateTime(s.Created.Year + @"/12/31 23:59:59.000"),
										BloodSamples = new List<BloodSampleModel>(1),
										PackAddressCode = User.User.DeptCode,
										CurrentBloodSampleId = s.Id,
										CallingTypeType = CallingType.Create,
										SampleNum = s.SampleNum,
										FirstPackOperator = User.User.Name,
										IsSample = true
									};

									model.BloodSamples.Add(ModelTransfer.BloodSampleTransfer(s));

									if (autoPrint)
									{
										TempData["AutoPrintInPackageSupplyNum"] = sampleNum;
									}

									TempData["PrePackage"] = model;
									return RedirectToAction("PrePackage", new { package = model, IsRevisit = IsRevisit });
								}

								TempData["PackagingInfo"] = "已移入现有空箱：" + pa2.BoxNo;

								packageId = pa2.Id;

								// Places the sample in the second box, which still has room.
								isPut = packagingService.PutBloodSampleInBox(sampleNum, packageId, User.User.Name);
							}
                            //没有满
                            else
							{
								// The chosen box still has room, so the sample goes into it with
								// an "added successfully" message.
								TempData["PackagingInfo"] = "添加成功";
								isPut = packagingService.PutBloodSampleInBox(sampleNum, packageId, User.User.Name);
							}

                            if (isPut)
                            {
                                // The log entry re-reads the box so the sample's stored freeze
                                // number and order number are recorded.
                                var package = packagingService.GetPackage(packageId);
                                var sample = package.BloodSamples.FirstOrDefault(x => x.SampleNum == sampleNum);
                                sysModel.LogContent =
                                    $"账号{User.UserName}在{DateTime.Now.ToString()}新建了血样装箱，装箱信息【箱子编号：{package.BoxNo}，血样总数量：{package.BloodSamples.Count()}，血样号：{sample.SampleNum}，冻存编号：{sample.PackNum}，装箱序号：{sample.PackageOrderNum}】";
                                sysService.CreateSysOptionLog(sysModel);
                            }
                        }
                        else
						{
							//新建箱子记录到TempData
							var pa2 = packagingService.GetLastestPackageInType(s.PlasmaType, User.User.DeptCode, s.Created, WarehouseOutTypeEnum.Sample, isNotchecked: true);

							if (pa2.BloodSamples.Count == pa2.ItemNum)
							{
								var model = new PackageDisplayModel
								{
									BoxNo = "",
									PlasmaType = s.PlasmaType,
									ItemNum = packagingService.ItemNum(),
									Created = s.Created.Year == DateTime.Now.Year ? DateTime.Now : Convert.ToDateTime(s.Created.Year + @"/12/31 23:59:59.000"),
									DateCollected = DateTime.Now,
									LastModified = s.Created.Year == DateTime.Now.Year ? DateTime.Now : Convert.ToDateTime(s.Created.Year + @"/12/31 23:59:59.000"),
									BloodSamples = new List<BloodSampleModel>(1),
									PackAddressCode = User.User.DeptCode,
									CurrentBloodSampleId = s.Id,
									CallingTypeType = CallingType.Create,
									SampleNum = s.SampleNum,
									FirstPackOperator = User.User.Name,
									IsSample = true
								};

								model.BloodSamples.Add(ModelTransfer.BloodSampleTransfer(s));

								if (autoPrint)
								{
									TempData["AutoPrintInPackageSupplyNum"] = sampleNum;
								}

								TempData["PrePackage"] = model;
								return RedirectToAction("PrePackage", new { package = model, IsRevisit = IsRevisit });
							}
							TempData["PackagingInfo"] = "已移入现有空箱：" + pa2.BoxNo;

							packageId = pa2.Id;

							isPut = packagingService.PutBloodSampleInBox(sampleNum, packageId, User.User.Name);
						}
					}

					// A false put result is reported as the item already being in another box.
					if (!isPut)
					{
						if (IsPlasma)
						{
							TempData["PackagingError"] = "添加失败，血浆已入其他箱";
						}
						else
						{
							TempData["PackagingError"] = "添加失败，血样已入其他箱";
						}
					}
					else
					{
						if (autoPrint)
						{
							if (IsPlasma)
							{
								TempData["AutoPrintInPackageSupplyNum"] = plasmaSupplySn;
							}
							else
							{
								TempData["AutoPrintInPackageSupplyNum"] = sampleNum;
							}
						}
					}
				}
				catch (NotFoundException e)
				{
					// When no box exists for the item, OnCreate builds the first-item model for a
					// new box.
					if (e.Contains("package") || e.Contains("packages"))
					{
						return OnCreate(plasmaSupplySn, sampleNum, IsPlasma);
					}
					// A missing plasma also goes through OnCreate, whose own lookup fails and
					// sends the user to Index with "cannot find this plasma".
					if (e.Contains("plasma"))
					{
						TempData["PackagingError"] = "添加失败，血浆不存在";
						return OnCreate(plasmaSupplySn, sampleNum, IsPlasma);
					}
					// A "Year" not-found is reported as there being no empty box for that year's
					// plasma.
					if (e.Contains("Year"))
					{
						TempData["PackagingError"] = "添加失败，该年份的血浆没有空箱子可以放入";
						return Index(new PackageQueryModel());
					}
					// throw; rethrows the original exception unchanged.
					throw;
				}
				catch (SampleNotFoundException) {
					// The remaining failures, including the setting-rule Exception, show their
					// message on the Index view rendered in this request.
					TempData["PackagingError"] = "添加失败，血样不存在";
					return Index(new PackageQueryModel());
				}
				catch (PackageIsNotEnouthException)
				{

					TempData["PackagingError"] = "装箱失败" ;
					return Index(new PackageQueryModel());
				}
				catch (Exception e)
				{
					TempData["PackagingError"] = e.Message;
					return Index(new PackageQueryModel());
				}

				// On success or on a failed put, the user returns to the box that was used.
				return RedirectToAction("EditPackage", new { packageId = packageId, plasmaId = p.Id, IsRevisit = IsRevisit });
			}
		}

		/// <summary>
		/// Builds the unsaved model for a new box whose first item is the given plasma or sample.
		/// If a non-full box turns up, it redirects back to Package instead. isPlasma also fixes
		/// the IsRevisit value passed on.
		/// </summary>
		private ActionResult OnCreate(string supplySn, string sampleNum, bool isPlasma)
		{
            string isRevisit = "0";
            if (!isPlasma) {
                isRevisit = "1";
            }
			var model = new PackageDisplayModel();
			var plasmaService = Service.ServiceManagerFactory.CreatePlasmaService(UserGuid);
			var samplingService = Service.ServiceManagerFactory.CreateSamplingService(UserGuid);
			var packagingService = Service.ServiceManagerFactory.CreatePackagingService(UserGuid);
			try
			{
                if (isPlasma)
                {
                    // Trim is called before the emptiness check, so a serial number made only of
                    // spaces counts as empty.
                    supplySn = supplySn.Trim();
                    if (!string.IsNullOrEmpty(supplySn))
                    {
                        var pt = plasmaService.GetPlasma(supplySn);
                        // Repeats Package's status, reweight and immune-plasma checks, because
                        // this path can be reached without them having run.
                        if (pt.BloodStatus != BloodStatusEnum.Normal)
                        {
                            TempData["PackagingError"] = "血浆状态异常，无法包装";
                            return RedirectToAction("PrePackage", new { IsRevisit = isRevisit });
                        }
						if (pt.ReweightVolume < 0.01)
						{
							TempData["PackagingError"] = "添加失败，血浆未复称";
							return RedirectToAction("PrePackage", new { IsRevisit = isRevisit });
						}
						//添加免疫血浆检验未检验的拦截
						if (pt.Registration.Archive.TemplatePlasmaType != (int)PlasmaTypeEnum.Normal || pt.Registration.Archive.PlasmaType != (int)PlasmaTypeEnum.Normal)
						{
							var unCheckWhenTMPack = ConfigHelper.UnCheckWhenTMPack;
							// Unlike Package, this check does not look at the CheckResultsIfNormal
							// setting: any missing or non-Normal result blocks immune plasma.
							if (!unCheckWhenTMPack && (pt.BloodTestResult == null || pt.BloodTestResult.Result != TestResultEnum.Normal))
							{
								TempData["PackagingError"] = "添加失败，免疫血浆未检验";
								return RedirectToAction("PrePackage", new { IsRevisit = isRevisit });
							}
						}

                        model = new PackageDisplayModel
						{
							BoxNo = "",
							PlasmaType = pt.PlasmaType,
							ItemNum = packagingService.ItemNum(),
							CountWeight = pt.ReweightVolume,
							Created = pt.Created.Year == DateTime.Now.Year ? DateTime.Now : Convert.ToDateTime(pt.Created.Year + @"/12/31 23:59:59.000"),
							DateCollected = DateTime.Now,
							BloodLocation = pt.BloodLocation,
							BloodStatus = pt.BloodStatus,
							LastModified = DateTime.Now,
							Plasmas = new List<PlasmaModel>(1),
							PackAddressCode = User.User.DeptCode,
							CurrentPlasmaId = pt.Id,
							FirstPackOperator = User.User.Name,
							SupplySn = pt.SupplySn,
                            IsSample = false
                        };

                        model.Plasmas.Add(ModelTransfer.PlasmaTransfer(pt));
                        model.CurrentPlasmaId = pt.Id;
                        model.SupplySn = supplySn;
                        model.IsSample = false;

						// A plasma that is already boxed gets that box attached as
						// DuplicatePackage so the view can show where it is.
						if (pt.PackageId != null)
						{
                            PackageDTO packageDTO = packagingService.GetPackage(pt.PackageId.Value);
                            var packageModel = ModelTransfer.PackageTransfer(packageDTO, packageDTO.Plasma, true, isNeedDispaly:true);
                            model.DuplicatePackage = packageModel;
                        }
						else
						{
                            //有未满的箱子则直接进入Package方法包装
                            try
                            {
                                // If the latest matching box for this plasma has room, the flow
                                // goes back to Package with that box instead of proposing a new
                                // one.
                                var packageDTO = packagingService.GetLastestPackageInType(pt.PlasmaType, User.User.DeptCode, pt.Created, WarehouseOutTypeEnum.Plasma, isNotchecked: true);
                                if (packageDTO.Plasma.Count != packageDTO.ItemNum)
                                {
                                    return RedirectToAction("Package", new
                                    {
                                        PlasmaSupplySn = supplySn,
                                        PackageId = packageDTO.Id,
                                        IsRevisit = isRevisit
                                    });
                                }
                            }
                            catch (NotFoundException)
                            {
                                //找不到未满箱则进入备包装页须新建
                            }
						}
					}
					else
					{
						ViewBag.Archive = new ArchiveModel();
						// An empty serial number is thrown as NotFoundException and handled by the
						// catch at the end of this method.
						throw new NotFoundException("Plasma");
					}
				}
				else
				{
					sampleNum = sampleNum.Trim();
					if (!string.IsNullOrEmpty(sampleNum))
					{
						var st = samplingService.GetSample(sampleNum);
                        model = new PackageDisplayModel
						{
							BoxNo = "",
							PlasmaType = st.PlasmaType,
							ItemNum = packagingService.ItemNum(),

							Created = st.Created.Year == DateTime.Now.Year ? DateTime.Now : Convert.ToDateTime(st.Created.Year + @"/12/31 23:59:59.000"),
							DateCollected = DateTime.Now,
							LastModified = DateTime.Now,
							BloodSamples = new List<BloodSampleModel>(1),
							PackAddressCode = User.User.DeptCode,
							CurrentBloodSampleId = st.Id,
							FirstPackOperator = User.User.Name,
                            SampleNum = st.SampleNum,
                            IsSample = false
                        };

                        model.BloodSamples.Add(ModelTransfer.BloodSampleTransfer(st));
                        model.CurrentBloodSampleId = st.Id;
                        model.SampleNum = sampleNum;
                        // The model is marked as a sample box here, so PrePackage reads the
                        // BloodSamples list.
                        model.IsSample = true;

						if (st.PackageId != null)
						{
                            // An already boxed sample likewise gets its existing box attached as
                            // DuplicatePackage.
                            PackageDTO packageDTO = packagingService.GetPackage(st.PackageId.Value);
                            var packageModel = ModelTransfer.PackageTransfer(packageDTO, packageDTO.Plasma, true, isNeedDispaly: true);
                            model.DuplicatePackage = packageModel;
						}
						else
						{
							//1.如果血樣未入箱,有箱号 且使用这个箱号中没一箱到limit 则直接进入Package方法包装
							try
							{
								// A sample box with room sends the flow back to Package with its
								// id.
								var packageDTO =
									packagingService.GetLastestPackageInType(st.PlasmaType, User.User.DeptCode, st.Created, WarehouseOutTypeEnum.Sample, isNotchecked: true);
								if (packageDTO.BloodSamples.Count != packageDTO.ItemNum)
								{
									return RedirectToAction("Package", new
									{
										PlasmaSupplySn = supplySn,
										SampleNum = sampleNum,
										PackageId = packageDTO.Id,
										IsRevisit = isRevisit
									});
								}
							}
							catch (NotFoundException)
							{
								//找不到未满箱则进入备包装页须新建
							}
						}
					}
					else
					{
						ViewBag.Archive = new ArchiveModel();
						throw new NotFoundException("Plasma");
					}
				}

                // Only a plasma model supplies an archive; sample models get a blank ArchiveModel.
                if (model.CurrentPlasmaId != null)
                {
                    ViewBag.Archive = model.CurrentPlasma.Registration.Archive;
                }
                else
                {
                    ViewBag.Archive = new ArchiveModel();
                }
                // Create tells PrePackage to generate a box number and save the box when the form
                // comes back.
                model.CallingTypeType = CallingType.Create;

                ViewBag.CanUnpackagePlasma = _canUnpackagePlasma.Value;

                // The model is stored in TempData for PrePackage, which restores it when no model
                // is bound.
                TempData["PrePackage"] = model;
                return RedirectToAction("PrePackage", new { package = model, IsRevisit = isRevisit });
            }
			catch (NotFoundException)
			{
                // The error message names plasma or sample according to isPlasma, and the list
                // page is rendered in this request.
                if (isPlasma)
                {
                    TempData["PackagingError"] = "找不到此血浆";
                }
                else
                {
                    TempData["PackagingError"] = "找不到此血样";
                }
				return Index(new PackageQueryModel());
			}
        }

        /// <summary>
        ///     通过箱子编号获取该箱子内的血浆信息
        /// </summary>
        /// <param name="packageId">箱子编号</param>
        /// <returns></returns>
		public ActionResult Plasmas(Guid packageId)
		{
            // Plasma whose supply serial number is in this list is left out of the JSON rows.
            string[] filterF = new string[] { "4402807305211129", "4402804961211207", "4402802708211209", "4402805758211209", "4402807650211209", "4402807943211209", "4402807530211209", "4402803773211211", "4402806885211211", "4402803382211212", "4402805933211212", "4402805796211212", "4402807642211212", "4402806566211212", "4402807643211212", "4402803533211213", "4402800715211213", "4402802912211213", "4402807199211213", "4402806986211214", "4402801224211214", "4402805598211216", "4402807072211216", "4402800080211216", "4402804802211218", "4402800235211219", "4402807038211219", "4402800773211219", "4402804962211219", "4402800175211219", "4402806816211220", "4402802555211220", "4402805823211220", "4402807879211220", "4402807816211221", "4402803080211221", "4402807837211221", "4402807613211221", "4402804406211223", "4402804581211223", "4402803141211225", "4402805573211226", "4402807830211227", "4402807796211228", "4402807718211228", "4402807228211230", "4402805201211230", "4402806887220101", "4402807969220101", "4402807298220101", "4402102905220109", "4402102209220109", "4402100216220109", "4402100017211213" };

            var package = Service.ServiceManagerFactory.CreatePackagingService(UserGuid).GetPackage(packageId);

			// Projects each plasma into a flat row for the grid. When BloodTestResult is null, ?.
			// makes each test column null instead of throwing.
			var items = package.Plasma.Where(t => !filterF.Contains(t.SupplySn)).Select(p => new
			{
				p.PackNum,
				p.Registration.SupplyNum,
				DateCollected=p.DateCollected.ToDateString("yyyy-MM-dd"),
				Weight=p.ReweightVolume.ToString("0.00"),
				p.Registration.Archive.PersonalInfo.Name,
				BloodType = p.Registration.Archive.BloodType.ToDescription(),
				Gender = p.Registration.Archive.PersonalInfo.Gender.ToDescription(),
				p.Registration.Archive.PlasmaCard,
				TestTP = p.BloodTestResult?.TP.ToDescription(),
				TestALT = p.BloodTestResult?.ALT.ToDescription(),
				TestHBsAg = p.BloodTestResult?.HBsAg.ToDescription(),
				Syphilis = p.BloodTestResult?.Syphilis.ToDescription(),
				HCVAb = p.BloodTestResult?.HCVAb.ToDescription(),
				HIVAb = p.BloodTestResult?.HIVAb.ToDescription(),
                TestResult = p.TestResult == TestValidationResultEnum.Qualified && ConfigHelper.CompanyName == CompanyNameEnum.Central ? "合格" : p.TestResult.ToDescription()
            });

            // Rows are sorted by freeze number and wrapped in an object whose rows property the
            // grid reads.
            var models = new
            {
                rows = items.OrderBy(m => m.PackNum)
            };

			// AllowGet is required because MVC's Json refuses GET requests unless it is told
			// otherwise.
			return Json(models, JsonRequestBehavior.AllowGet);
		}

        /// <summary>
        /// 通过箱子编号获取该箱子内的血样信息
        /// </summary>
        /// <param name="packageId">箱子编号</param>
        /// <returns></returns>
		public ActionResult BloodSample(Guid packageId)
		{
			// Loads the box and returns its blood samples as JSON grid rows.
			var package = Service.ServiceManagerFactory.CreatePackagingService(UserGuid).GetPackage(packageId);

			// Projects each sample into a flat row with its archive details and its creation and
			// collection dates.
			var items = package.BloodSamples.Select(p => new
			{
				p.PackNum,
				p.Archive.PersonalInfo.Name,
				BloodType = p.Archive.BloodType.ToDescription(),
				Gender = p.Archive.PersonalInfo.Gender.ToDescription(),
				p.Archive.PlasmaCard,
				SampleType = p.SampleType,
				p.SampleNum,
				CreateDate = p.Created.ToDateString("yyyy-MM-dd"),
				CollectDate = p.CollectDate.ToDateString("yyyy-MM-dd")
			});

			// Rows are wrapped in an object with a rows property, sorted by freeze number, as in
			// Plasmas.
			var models = new
			{
				rows = items.OrderBy(m => m.PackNum)
			};

			return Json(models, JsonRequestBehavior.AllowGet);
		}

		/// <summary>
		/// Expands a box-number template. "Station" becomes ConfigHelper.StationCode, a run of #
		/// becomes the zero-padded number, and a date pattern becomes today's date.
		/// </summary>
		public static string GetRegexTempletNum(string input, int num = 0)
		{
			string strone = string.Empty;
			string strtwo = string.Empty;
			// This replacement runs first, so the station code is already in place before the #
			// and date patterns are searched.
			input = input.Replace("Station", ConfigHelper.StationCode);
			Regex regex = new Regex(@"#+");
			// Only the first run of # sets the width. For example, "####" with num 12 gives
			// "0012", and 12345 stays "12345" because D is a minimum width.
			string m = regex.Match(input).Value;
			if (!string.IsNullOrEmpty(m))
			{
				var str = num.ToString("D" + m.Length);
				// The matched run is used as a pattern, so every other identical run of # in the
				// template gets the same number.
				var regex2 = new Regex(m);
				strone = regex2.Replace(input, str);
			}
			else
			{
				strone = input;
			}
			// The first run of yy, yyyy, MM or dd pieces is formatted with today's date; for
			// example, "yyMM" becomes the two-digit year followed by the two-digit month.
			// Identical text elsewhere in the template is replaced as well.
			Regex regex3 = new Regex(@"(yy|yyyy|MM|dd)+");
			string m1 = regex3.Match(strone).Value;
			if (!string.IsNullOrEmpty(m1))
			{
				var str1 = DateTime.Now.ToString(m1);
				var regex4 = new Regex(m1);
				strtwo = regex4.Replace(strone, str1);
			}
			else
			{
				// A template with no date pattern is returned after the # step only.
				strtwo = strone;
			}
			return strtwo;
		}

		#endregion
		/// <summary>
		/// Reports whether a box has reached its ItemNum capacity (count &gt;= ItemNum). For
		/// example, 30 bags in a 30-bag box is full.
		/// </summary>
		private bool CheckFull(PackageDTO package)
		{
			bool isfull = false;
			//浆站(44027)需要实时查询该箱子的数量，判断是否满箱
			if (ConfigHelper.CompanyName == CompanyNameEnum.Central || ConfigHelper.CompanyName == CompanyNameEnum.Other)
			{
				// For the Central and Other company settings, the one station code tested here
				// counts the box's plasma live by box number. Other stations read the count Redis
				// keeps for the box.
				if (ConfigHelper.StationCode == "44027")
				{
					var psr = Service.ServiceManagerFactory.CreatePackagingService(UserGuid);
					var realTimePlasma = psr.GetPlasmaInBoxNo(package.BoxNo);
					isfull = realTimePlasma.Count() >= package.ItemNum;
				}
				else
				{
					//redis判断
					var packnum= CacheHelper.GetInstance().GetPackNumForNoChange("PackNum", package.BoxNo);
					// int.Parse throws on a missing or non-numeric cached count; in Package, that
					// exception reaches the general catch and its message is shown.
					isfull = int.Parse(packnum) >= package.ItemNum;
				}
			}
			else
			{
				//数据库判断
				isfull = package.Plasma.Count() >= package.ItemNum;
			}
			return isfull;
		}
		/// <summary>
		/// Static, so a single lock object is shared by every controller instance and request in
		/// the application domain.
		/// </summary>
		private static object _locker = new object();
    }
}
