/*
 * Initialize opens a PowerContext, creates the database when it is missing and passes it to Seed.
 * Seed adds, in order, a department and a title, every power, the Administrators role holding
 * them, the admin user, the menu tree, one row per setting key, configuration rows, reports with
 * their conditions, and the vaccines. One local list of powers is shared by the role step and the
 * menu step, so both point at the same Power objects. Nothing is written until the single
 * SaveChanges at the end of Seed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database.Entity;
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Database
{
    /// <summary>
    /// The least data a new station needs: the administrator, the powers, the menu, the settings, the
    /// dashboard reports, a department and a title. Seed runs only while the user "admin" does not exist.
    /// </summary>
    public static class DbInitializer
    {
        /// <summary>
        /// Seed stops at once when a user with this name exists, so the name also marks that
        /// seeding has already run.
        /// </summary>
        public const string AdminUserName = "admin";
        /// <summary>
        /// Starting password of the seeded admin; it is stored as the result of EncryptSha1, not as
        /// this text.
        /// </summary>
        public const string AdminPassword = "Admin@12345";

        /// <summary>Every power named by a controller's ViewPower (plus SensitiveSetting, checked by the
        /// settings page): name, title, group.</summary>
        private static readonly string[][] PowerNames =
        {
            new[] { "UserView", "用户管理", "系统管理" }, new[] { "RoleView", "角色管理", "系统管理" },
            new[] { "DeptView", "部门管理", "系统管理" }, new[] { "TitleView", "职位管理", "系统管理" },
            new[] { "SettingView", "系统设置", "系统管理" }, new[] { "ConfigView", "配置管理", "系统管理" },
            new[] { "ExamLimitView", "体检限值", "系统管理" }, new[] { "SysOptionLogView", "操作日志", "系统管理" },
            new[] { "UpdatePasswords", "修改密码", "系统管理" }, new[] { "SensitiveSetting", "敏感设置", "系统管理" },
            new[] { "System_Admin", "系统管理员", "系统管理" },
        };

        /// <summary>
        /// Powers of the business pages; each is created with its own name as title and the
        /// business group. Together with PowerNames they cover every power a seeded menu page
        /// names, so the menu step only finds existing ones.
        /// </summary>
        private static readonly string[] BusinessPowers =
        {
            "Appointment", "ApproveMigrate", "ArchiveManageInfo", "ArchiveView", "AwardVindicate", "BloodSpepView",
            "BloodTestView", "CardApply", "CardDeliver", "CategoryView", "CollectingReaction", "CollectingRecord",
            "CollectingView", "ConsumeView", "DeptInView", "DeptOutView", "DeviceAcceptView", "DeviceCheckView",
            "DeviceInfoView", "EditExamDataView", "Electrocardiogram", "EnterpriseSummary", "ExamInfoValidation",
            "GoodsView", "HBsAgAntibodyInject", "HBsAgAntibodyRecord", "InjectInfo", "Integral", "IntradayPlysicalExam",
            "IntradayTest", "InventoryView", "KJ001", "LastPsnphysicalExam", "MedicalView", "MigrateArchive",
            "ModifiedView", "Packaging", "Payment", "PersonalInfoUpdate", "PlasmaCardRecordView", "PlasmaHandleManage",
            "PlasmaStatusHandle", "ProducerView", "PurchasePlanView", "PurchasingInView", "PurchasingOutView",
            "QuickFreezeView", "ReceiveSampleView", "RecentPhotoView", "RegistrationView", "RepositoryView",
            "ResponseView", "RevisitSampleManage/CreateRevisitSample", "SampleHB", "SamplingView", "ScrapPlasma",
            "ScrapView", "SpepInfoValidation", "SpepModifiedView", "SpepSamplingView", "TCUTest", "ValidationView",
            "WarehouseIn", "WarehouseMessageView", "WarehouseOut", "WarehouseSampleOut", "Weighing", "WorkerManage",
            "XRayView", "信访举报", "现场检查", "设备情况", "城镇收支",
            "ColdChainRecordView",
            "CanteenView",
            "IdChecking", "ApproveMigrate_Read", "ApproveMigrate_Approve", "MigrateArchive_Read", "MigrateArchive_Create",
        };

        /// <summary>The menu's areas, in menu order: area, menu text.</summary>
        private static readonly string[][] MenuAreas =
        {
            new[] { "Admin", "系统管理" },
            new[] { "CountryAPI", "国家平台" },
            new[] { "ColdChain", "冷链管理" },
            new[] { "Devices", "设备管理" },
            new[] { "Material", "物资管理" },
            new[] { "Regist", "浆员登记" },
            new[] { "Report", "报表" },
            new[] { "PhysicalExamination", "体检" },
            new[] { "Sampling", "血样管理" },
            new[] { "BloodSampleHB", "HB管理" },
            new[] { "QuickCheckResultMgmt", "快检管理" },
            new[] { "RevisitSampleManage", "回访血样" },
            new[] { "Collecting", "采浆管理" },
            new[] { "Vaccine", "免疫管理" },
            new[] { "Card", "浆员卡管理" },
            new[] { "CanteenDiningManage", "食堂管理" },
            new[] { "FaceRecord", "人脸识别" },
            new[] { "Message", "消息" },
            new[] { "BloodTest", "检验管理" },
            new[] { "PlasmaStorageMgmt", "血浆存储" },
            new[] { "WarehouseMgmt", "成品库管理" },
            new[] { "Payment", "付费管理" },
            new[] { "ArchiveInfo", "档案查询" },
            new[] { "Approve", "指纹审核" },
            new[] { "MigrateArchive", "档案迁移" },
            new[] { "History", "修改历史" },
        };

        /// <summary>Menu pages, one line a page: area, controller, menu text, power (null: every user).</summary>
        private static readonly string[][] MenuPages =
        {
            new[] { "Admin", "User", "用户管理", "UserView" },
            new[] { "Admin", "Role", "角色管理", "RoleView" },
            new[] { "Admin", "Dept", "部门管理", "DeptView" },
            new[] { "Admin", "Title", "职位管理", "TitleView" },
            new[] { "Admin", "Setting", "系统设置", "SettingView" },
            new[] { "Admin", "Config", "配置管理", "ConfigView" },
            new[] { "Admin", "ResidenceAddressManage", "户籍地址维护", "ConfigView" },
            new[] { "Admin", "PhysicalExamsLimit", "体检限值", "ExamLimitView" },
            new[] { "Admin", "SysOptionLog", "操作日志", "SysOptionLogView" },
            new[] { "Admin", "UpdatePassword", "修改密码", "UpdatePasswords" },
            new[] { "CountryAPI", "StationSummary", "浆站概况", "EnterpriseSummary" },
            new[] { "CountryAPI", "Equipment", "设备情况", "设备情况" },
            new[] { "CountryAPI", "In_exp", "城镇收支", "城镇收支" },
            new[] { "CountryAPI", "Worker", "人员情况", "WorkerManage" },
            new[] { "CountryAPI", "ComplianceCheck", "现场检查", "现场检查" },
            new[] { "CountryAPI", "Dissension", "信访举报", "信访举报" },
            new[] { "ColdChain", "ColdChainRecord", "冷链记录", "ColdChainRecordView" },
            new[] { "Devices", "DeviceInfo", "设备信息", "DeviceInfoView" },
            new[] { "Devices", "DeviceAccept", "设备领用", "DeviceAcceptView" },
            new[] { "Devices", "DeviceCheck", "设备点检", "DeviceCheckView" },
            new[] { "Material", "Category", "物资分类", "CategoryView" },
            new[] { "Material", "Producer", "生产厂商", "ProducerView" },
            new[] { "Material", "Goods", "物资", "GoodsView" },
            new[] { "Material", "Repository", "仓库", "RepositoryView" },
            new[] { "Material", "Inventory", "库存", "InventoryView" },
            new[] { "Material", "PurchasePlans", "采购计划", "PurchasePlanView" },
            new[] { "Material", "PurchasingIn", "采购入库", "PurchasingInView" },
            new[] { "Material", "PurchasingOut", "采购出库", "PurchasingOutView" },
            new[] { "Material", "DeptIn", "科室领用", "DeptInView" },
            new[] { "Material", "DeptOut", "科室退库", "DeptOutView" },
            new[] { "Material", "Consume", "物资消耗", "ConsumeView" },
            new[] { "Material", "Scrap", "物资报废", "ScrapView" },
            new[] { "Regist", "Archive", "浆员档案", "ArchiveView" },
            new[] { "Regist", "IdPhoto", "证件照片", "ArchiveView" },
            new[] { "Regist", "RecentPhoto", "近期照片", "RecentPhotoView" },
            new[] { "Regist", "UpdatePersonalInfo", "身份信息变更", "PersonalInfoUpdate" },
            new[] { "Regist", "LastPsnphysicalExam", "最近检查结论", "LastPsnphysicalExam" },
            new[] { "Regist", "IntradayPlysicalExam", "当日检查状况", "IntradayPlysicalExam" },
            new[] { "Regist", "CollectingRecord", "采浆记录", "CollectingRecord" },
            new[] { "Report", "Report", "报表查询", null },
            new[] { "Regist", "Registration", "每日登记", "RegistrationView" },
            new[] { "PhysicalExamination", "MedicalRecord", "病史询问", "MedicalView" },
            new[] { "PhysicalExamination", "XRay", "胸片", "XRayView" },
            new[] { "PhysicalExamination", "Electrocardiogram", "心电图", "Electrocardiogram" },
            new[] { "PhysicalExamination", "ExamInfoValidation", "体征信息审核", "ExamInfoValidation" },
            new[] { "PhysicalExamination", "SpepInfoValidation", "蛋白电泳审核", "SpepInfoValidation" },
            new[] { "PhysicalExamination", "ModifiedView", "浆员状态变更", "ModifiedView" },
            new[] { "PhysicalExamination", "SpepModifiedView", "蛋白电泳状态变更", "SpepModifiedView" },
            new[] { "PhysicalExamination", "CollectingReaction", "献浆反应", "CollectingReaction" },
            new[] { "Sampling", "BloodSample", "血样采集", "SamplingView" },
            new[] { "Sampling", "SpepSample", "蛋白电泳血样", "SpepSamplingView" },
            new[] { "Sampling", "ReceiveSample", "血样接收", "ReceiveSampleView" },
            new[] { "BloodSampleHB", "SampleHB", "HB结果", "SampleHB" },
            new[] { "QuickCheckResultMgmt", "QuickCheckResult", "快检结果", "KJ001" },
            new[] { "RevisitSampleManage", "RevisitSampleManage", "回访队列", null },
            new[] { "RevisitSampleManage", "CreateRevisitSample", "新建回访血样", "RevisitSampleManage/CreateRevisitSample" },
            new[] { "Collecting", "Validation", "采前核查", "ValidationView" },
            new[] { "Collecting", "Collecting", "血浆采集", "CollectingView" },
            new[] { "Collecting", "PlasmaHandleManage", "供浆者处理", "PlasmaHandleManage" },
            new[] { "Collecting", "ScrapPlasma", "血浆报废", "ScrapPlasma" },
            new[] { "Vaccine", "Appointment", "免疫预约", "Appointment" },
            new[] { "Vaccine", "InjectInfo", "免疫注射", "InjectInfo" },
            new[] { "Card", "Apply", "浆员卡申领", "CardApply" },
            new[] { "Card", "Deliver", "浆员卡发放", "CardDeliver" },
            new[] { "Card", "PlasmaCardRecord", "浆员卡状态", "PlasmaCardRecordView" },
            new[] { "CanteenDiningManage", "Canteen", "用餐记录", "CanteenView" },
            new[] { "FaceRecord", "FaceRecord", "人脸识别记录", null },
            new[] { "Message", "Message", "消息记录", null },
            new[] { "BloodTest", "Test", "检验信息", "BloodTestView" },
            new[] { "BloodTest", "IntradayTest", "当日检验", "IntradayTest" },
            new[] { "BloodTest", "BloodSpep", "蛋白电泳结果", "BloodSpepView" },
            new[] { "BloodTest", "TCUTest", "TCU检测", "TCUTest" },
            new[] { "BloodTest", "HBsAgAntibodyRecord", "乙肝抗体记录", "HBsAgAntibodyRecord" },
            new[] { "BloodTest", "HBsAgAntibodyInject", "乙肝注射", "HBsAgAntibodyInject" },
            new[] { "BloodTest", "BiologicalResponse", "生物反应", "ResponseView" },
            new[] { "PlasmaStorageMgmt", "Weighing", "血浆复称", "Weighing" },
            new[] { "PlasmaStorageMgmt", "QuickFreeze", "血浆速冻", "QuickFreezeView" },
            new[] { "PlasmaStorageMgmt", "Packaging", "血浆装箱", "Packaging" },
            new[] { "WarehouseMgmt", "WarehouseIn", "成品入库", "WarehouseIn" },
            new[] { "WarehouseMgmt", "WarehouseOut", "成品出库", "WarehouseOut" },
            new[] { "WarehouseMgmt", "WarehouseSampleOut", "血样出库", "WarehouseSampleOut" },
            new[] { "WarehouseMgmt", "WarehouseMessage", "库存预警", "WarehouseMessageView" },
            new[] { "Payment", "Payment", "血浆付费", "Payment" },
            new[] { "Payment", "Integral", "积分管理", "Integral" },
            new[] { "Payment", "AwardVindicate", "奖励规则", "AwardVindicate" },
            new[] { "ArchiveInfo", "Archive", "档案查询", "ArchiveManageInfo" },
            new[] { "ArchiveInfo", "PlasmaStatusHandle", "浆员状态处理", "PlasmaStatusHandle" },
            new[] { "Approve", "Review", "指纹审核", "IdChecking" },
            new[] { "MigrateArchive", "MigrateArchive", "档案迁移", "MigrateArchive" },
            new[] { "MigrateArchive", "ApproveMigrate", "迁移审批", "ApproveMigrate" },
            new[] { "History", "History", "修改历史", "System_Admin" },
        };

        /// <summary>Settings read as numbers (default "0"); settings read as text (default "" or the
        /// default their callers give); every other SettingKeyEnum member is a switch ("false").</summary>
        private static readonly HashSet<string> IntSettings = new HashSet<string>
        {
            "PackageItemNum", "LostIncome", "ExtendFee1", "ExtendFee2", "ExtendFee3", "VaccineSubvention", "IntegralPerPlasma",
            "SampleHBMaxTime", "SampleExpirationAlarm", "DefaultCollectedVolume", "DefaultCirculationTimes",
            "BiometricRecognitionType", "PayLastCount", "ElectrocardiogramDefaultResult",
            "ElectrocardiogramExpireDays", "MedicalRecordBiometricRecognitionType", "ExamInfoValidityPeriod",
            "XRAYISSUCCESS", "XRayRecordDateLimit", "CanCollectPlasmaMinAge", "CanCollectPlasmaMaxAge", "Biometric",
            "RegistrationBiometricRecognitionType", "RegistrationResidenceWillWxpiredInDays", "MinAge", "MaxAge",
            "RegularPlasmaMaxAge", "SameDayCollectingPlasmaLimitTime", "SetRegluarPlan",
            "NearestTimeBetweenTwoPlasma", "BlockState", "HasReportedFacedetec_to_the_ker", "IsRegularDayNotLimit",
            "RegularAge", "InRegularAge", "HowDaysFromLastPlasmaCanCreateRevistSample", "RevisitSampleOverTime",
            "BloodSampleBiometricRecognitionType", "RevistTimeInterval", "RevisitSampleTimeIntervalInHours",
            "Y_LIMIT_RECEIVE_HOURS", "R_LIMIT_RECEIVE_HOURS", "Receivefromdaybefore",
            "AmendMedicalRecordDefaultDays", "MedicalRecordValidDays", "SetRegluarPlanEnum", "MinPlasmaAge",
            "MaxTempPlasmaAge", "MaxRegularPlasmaAge", "RegularLimitDay", "RecordInvalidTime", "RevisitTestHours",
            "NormalTestHours", "InventoryDataPowerLimitation", "MaxAgeLimit", "RegularMaxAgeLimit"
        };

        /// <summary>
        /// Both sets only shape keys that are SettingKeyEnum members; a name here that no member
        /// matches is never written.
        /// </summary>
        private static readonly HashSet<string> StringSettings = new HashSet<string>
        {
            "SomeDayCanNotSave", "SupplyPayModificationPermission", "XRAYCONTENT", "XRAYDIAGNOSE",
            "RevisitSampleBoxNoRule", "InjectCount", "SpepSampleCollectInterval", "VaccinesAppointment",
            "MK_INSPECT_INVENTORY_REPOSITORY_NAME", "MK_INSPECT_HB_MATERIAL_NAME", "MK_INSPECT_ALT_MATERIAL_NAME",
            "MK_INSPECT_HBSAG_MATERIAL_NAME", "MK_INSPECT_HCV_MATERIAL_NAME", "MK_INSPECT_TP_MATERIAL_NAME",
            "MK_INSPECT_PRO_MATERIAL_NAME", "MK_INSPECT_HIV_MATERIAL_NAME", "MK_INSPECT_SYHILISC_MATERIAL_NAME",
            "BloodTestDeptRepo", "ShowReportTimeDetail", "ResetPassword"
        };

        /// <summary>
        /// Values that replace the fallback of "0", "" or "false"; for example, PackageItemNum is
        /// seeded as "30" instead of "0". Every key here is also in IntSettings or StringSettings,
        /// so none of these is stored as a Bool.
        /// </summary>
        private static readonly Dictionary<string, string> SettingDefaults = new Dictionary<string, string>
        {
            { "SomeDayCanNotSave", "365,345" }, { "SpepSampleCollectInterval", "365,345" }, { "InjectCount", "0,0" },
            { "SupplyPayModificationPermission", "All" }, { "RevisitSampleBoxNoRule", "Other" },
            { "ShowReportTimeDetail", "None" }, { "ResetPassword", "Calnelia@123" },
            { "CanCollectPlasmaMinAge", "18" }, { "CanCollectPlasmaMaxAge", "55" },
            { "MinAge", "18" }, { "MaxAge", "55" }, { "RegularPlasmaMaxAge", "60" }, { "NearestTimeBetweenTwoPlasma", "14" },
            { "SameDayCollectingPlasmaLimitTime", "180" }, { "RegistrationResidenceWillWxpiredInDays", "30" },
            { "SampleHBMaxTime", "48" }, { "Y_LIMIT_RECEIVE_HOURS", "48" }, { "R_LIMIT_RECEIVE_HOURS", "48" }, { "Receivefromdaybefore", "2" },
            { "VaccinesAppointment", "Unlimited" },
            { "SampleExpirationAlarm", "72" },
            { "MaxAgeLimit", "55" }, { "RegularMaxAgeLimit", "60" },
            { "MinPlasmaAge", "18" }, { "MaxTempPlasmaAge", "55" }, { "MaxRegularPlasmaAge", "60" }, { "NormalTestHours", "72" }, { "RevisitTestHours", "72" },
            { "PackageItemNum", "30" }, { "IntegralPerPlasma", "10" },
        };

        /// <summary>Creates the database when missing and seeds it.</summary>
        public static void Initialize()
        {
            // The context is disposed when Seed returns or throws, so the unsaved adds of a failed
            // seed are dropped.
            using (var db = new PowerContext())
            {
                // Builds the schema only for a missing database; an existing one is left as it is
                // before seeding.
                db.Database.CreateIfNotExists();
                // Runs on every Initialize; Seed's own admin check decides whether anything is
                // added.
                Seed(db);
            }
        }

        /// <summary>
        /// Takes a context that the caller owns and disposes; it does not call CreateIfNotExists
        /// itself, so the schema must already exist.
        /// </summary>
        public static void Seed(PowerContext db)
        {
            // Once admin exists, every later start returns here, so the steps below run again only
            // if that user is gone.
            if (db.Users.Any(u => u.UserName == AdminUserName)) return;

            // Reuses whatever department comes first rather than looking one up by name; only an
            // empty Depts table gets the default department with code 001.
            var dept = db.Depts.FirstOrDefault() ?? db.Depts.Add(new Dept
            {
                Id = Guid.NewGuid(), Name = "浆站", Description = "默认部门", Code = "001", SortIndex = 1, DeptType = DeptTypeEnum.Station
            });
            // Same rule as the department: the first title found is reused.
            var title = db.Titles.FirstOrDefault() ?? db.Titles.Add(new Title { Id = Guid.NewGuid(), Name = "管理员", Description = "默认职位" });

            // Loaded once; the lookup below searches this list, not the table, so a power added in
            // this run is found again before SaveChanges. For example, ConfigView, named by
            // PowerNames and by two menu pages, yields a single Power.
            var powers = db.Powers.ToList();
            // Finds a power by Name or creates it with the given title and group; title and group
            // take effect only for a new name, and an existing power keeps its own.
            Func<string, string, string, Power> power = (name, text, group) =>
            {
                var p = powers.FirstOrDefault(e => e.Name == name);
                if (p == null)
                {
                    // Added to the context now and saved with everything else at the end.
                    p = db.Powers.Add(new Power { Id = Guid.NewGuid(), Name = name, Title = text, Group = group });
                    // Without this, a second call with the same name would add a duplicate Power.
                    powers.Add(p);
                }
                return p;
            };
            foreach (var p in PowerNames) power(p[0], p[1], p[2]);
            foreach (var name in BusinessPowers) power(name, name, "业务");

            // Found by its exact name; a role that has been renamed leads to a new Administrators
            // role.
            var role = db.Roles.FirstOrDefault(r => r.Name == "Administrators")
                       ?? db.Roles.Add(new Role { Id = Guid.NewGuid(), Name = "Administrators" });
            // Runs before the menu step, so only the powers created so far join the role; this is
            // why the two lists must cover every power the menu names. An existing role only gains
            // the powers it lacks.
            foreach (var p in powers.Where(p => !role.Powers.Contains(p))) role.Powers.Add(p);

            // Created is local time from DateTime.Now; the user gets the title chosen above.
            var admin = db.Users.Add(new User
            {
                Id = Guid.NewGuid(), UserName = AdminUserName, Name = "系统管理员", Email = "admin@localhost",
                Password = AdminPassword.EncryptSha1(), IsActived = true, Created = DateTime.Now, Title = title
            });
            // Role and department go onto the new user's collections, and the Power objects behind
            // the role are the ones from the local list.
            admin.Roles.Add(role);
            admin.Depts.Add(dept);

            // The whole menu is built only when the table is empty; an existing menu is not merged
            // with the lists.
            if (!db.Menus.Any())
            {
                // The home page sorts first, with SortIndex 0 and an empty area.
                db.Menus.Add(new Menu { Id = Guid.NewGuid(), Name = "首页", NavigateUrl = "/Home/Index", Area = "", SortIndex = 0, Enabled = true });
                for (var a = 0; a < MenuAreas.Length; a++)
                {
                    var area = MenuAreas[a];
                    // Area headers sort after the home page at 100 plus their position: Admin is
                    // 100, CountryAPI 101, and so on up to History at 125 for the twenty-sixth
                    // area.
                    var parent = db.Menus.Add(new Menu { Id = Guid.NewGuid(), Name = area[1], NavigateUrl = "", Area = area[0], SortIndex = 100 + a, Enabled = true });
                    // Page numbering restarts at 1 within each area.
                    var index = 0;
                    // Pages are taken from MenuPages by area in list order, so an area's pages
                    // need not be next to each other: Registration is listed after the Report page
                    // yet becomes the eighth Regist page. A page whose area is absent from
                    // MenuAreas is never added.
                    foreach (var m in MenuPages.Where(m => m[0] == area[0]))
                        db.Menus.Add(new Menu
                        {
                            Id = Guid.NewGuid(), Name = m[2], NavigateUrl = "/" + m[0] + "/" + m[1] + "/Index", Area = m[0],
                            SortIndex = ++index, Enabled = true, Parent = parent, Power = m[3] == null ? null : power(m[3], m[2], area[1])
                        });
                }
            }

            // Keys already stored are skipped, so existing values survive and only settings for
            // new enum members are added.
            var keys = new HashSet<string>(db.Settings.Select(s => s.Key));
            // One row per SettingKeyEnum member; the set and default lookups use the member's
            // name, so a member with a new name is treated as a new key.
            foreach (SettingKeyEnum key in System.Enum.GetValues(typeof(SettingKeyEnum)))
            {
                var name = key.ToString();
                if (keys.Contains(name)) continue;
                // Example: PackageItemNum is in IntSettings and SettingDefaults, so it is stored
                // as "30" with Type String; RegularAge is in IntSettings with no default, so it
                // gets "0"; XRAYCONTENT is in StringSettings, so it gets ""; a member in neither
                // set becomes "false" with Type Bool.
                var isBool = !IntSettings.Contains(name) && !StringSettings.Contains(name);
                string value;
                // Fallback order: an explicit default first, then "false" for switches, "0" for
                // numbers and "" for texts.
                if (!SettingDefaults.TryGetValue(name, out value)) value = isBool ? "false" : IntSettings.Contains(name) ? "0" : "";
                // Numbers and texts both get SettingTypeEnum.String and only switches are Bool;
                // Title and Description share key.ToDescription().
                db.Settings.Add(new Setting
                {
                    Key = name, Title = key.ToDescription(), Description = key.ToDescription(), Value = value,
                    Type = isBool ? SettingTypeEnum.Bool : SettingTypeEnum.String
                });
            }

            // Each Value is an SQL query that returns one COUNT column, labelled by Text.
            if (!db.Configurations.Any(c => c.Group == "DashboardReport"))
            {
                db.Configurations.Add(new Configuration { Group = "DashboardReport", Text = "用户数", Value = "SELECT COUNT(*) AS COUNT FROM Users", Order = 1 });
                db.Configurations.Add(new Configuration { Group = "DashboardReport", Text = "角色数", Value = "SELECT COUNT(*) AS COUNT FROM Roles", Order = 2 });
                db.Configurations.Add(new Configuration { Group = "DashboardReport", Text = "浆员档案数", Value = "SELECT COUNT(*) AS COUNT FROM Archives", Order = 3 });
                // Counts today's uncanceled registrations: date('now', 'localtime') is the start
                // of the local day, so a registration at 08:00 today counts and one late yesterday
                // does not.
                db.Configurations.Add(new Configuration { Group = "DashboardReport", Text = "今日登记", Value = "SELECT COUNT(*) AS COUNT FROM Registrations WHERE IsCanceled = 0 AND DateCollected >= date('now', 'localtime')", Order = 4 });
            }
            // the cold-chain monitoring points whose readings ColdChainRecord/ChartShow draws
            if (!db.Configurations.Any(c => c.Group == "Monitor"))
            {
                // Text equals Value for both points, and Order sets their sequence.
                db.Configurations.Add(new Configuration { Group = "Monitor", Text = "其他冷库温度监控", Value = "其他冷库温度监控", Order = 1 });
                db.Configurations.Add(new Configuration { Group = "Monitor", Text = "QF205AE-TWD-203冷库温度监控", Value = "QF205AE-TWD-203冷库温度监控", Order = 2 });
            }

            // Two finger options, added without the existence check that the groups above have.
            db.Configurations.Add(new Configuration { Group = "fingerprint", Text = "右手食指", Value = "右手食指", Order = 1 });
            db.Configurations.Add(new Configuration { Group = "fingerprint", Text = "左手食指", Value = "左手食指", Order = 2 });
            // Both collecting-record keys share CollectingRecordSql. For paging, with pagesize 10
            // and pagenum 3 the offset is max(2, 0) * 10 = 20, giving rows 21 to 30, and pagenum 0
            // or 1 gives offset 0. A printSelected of 0 prints all rows; any other value prints
            // only the SupplyNums in supplyNumList.
            foreach (var key in new[] { "CollectingRecordNew", "CollectingRecordOld" })
                db.Reports.Add(new Report { Id = Guid.NewGuid(), Key = key, Title = "采浆记录", Sql = CollectingRecordSql });
            // Has no existence check of its own; its reports are added only because Seed got past
            // the admin check.
            SeedReports(db);
            // the vaccines (their stock: goods of the same name) and the injections of a full course
            if (!db.Vaccines.Any())
                foreach (var v in new[] { new { Type = InjectInfoTypeEnum.Hepatitis, Times = 3 }, new { Type = InjectInfoTypeEnum.Rabies, Times = 5 }, new { Type = InjectInfoTypeEnum.Tetanus, Times = 3 } })
                    db.Vaccines.Add(new Vaccine { Id = Guid.NewGuid(), Name = ((VaccineType)(int)v.Type).ToDescription(), Type = (int)v.Type, Times = v.Times });

            // Writes everything added above, vaccines included, in one call; each vaccine's name
            // comes from casting its InjectInfoTypeEnum through int to VaccineType, so the two
            // enums must share numbers.
            db.SaveChanges();
        }

        /// <summary>The reports of the report menu (with a group) and the label reports, with their conditions.</summary>
        private static void SeedReports(PowerContext db)
        {
            // Kept in a variable because each condition below needs its Id as ReportId, so it must
            // be added before them.
            var archives = db.Reports.Add(new Report
            {
                Id = Guid.NewGuid(), Key = "ArchiveList", Title = "浆员建档明细", Group = "浆员", SortIndex = 1,
                Sql = @"SELECT a.ArchiveCode AS 档案号, a.PlasmaCard AS 浆证号, p.Name AS 姓名, p.IDNum AS 身份证号, a.Created AS 建档时间
FROM Archives a JOIN PersonalInfoes p ON p.Id = a.PersonalInfoId
WHERE a.Created >= '{from}' AND a.Created < '{to}' AND {name}
ORDER BY a.Created"
            });
            // Helper that ties every condition it adds to the archive report through archives.Id.
            Func<int, string, string, string, ConditionTypeEnum, OperatorEnum, bool, ReportCondition> condition = (idx, title, name, replaceName, type, op, required) =>
                db.ReportConditions.Add(new ReportCondition
                {
                    Id = Guid.NewGuid(), ReportId = archives.Id, Idx = idx, Title = title, Name = name, ReplaceName = replaceName,
                    Type = type, Operator = op, Required = required
                });
            // {from} and {to} sit inside quotes in the SQL, so they take a bare date value; both
            // conditions are required.
            condition(1, "建档日期从", "a.Created", "{from}", ConditionTypeEnum.DateTime, OperatorEnum.Expression, true);
            condition(2, "至", "a.Created", "{to}", ConditionTypeEnum.DateTime, OperatorEnum.Expression, true);
            // {name} stands alone after AND, so whatever replaces it must be a whole boolean
            // expression on p.Name; this condition is optional.
            condition(3, "姓名", "p.Name", "{name}", ConditionTypeEnum.String, OperatorEnum.Like, false);
            // Lists the users with IsDeleted = 0, oldest first, and has no conditions.
            db.Reports.Add(new Report
            {
                Id = Guid.NewGuid(), Key = "UserList", Title = "用户清单", Group = "系统", SortIndex = 1,
                Sql = "SELECT UserName AS 用户名, Name AS 姓名, Email AS 邮箱, Created AS 创建时间 FROM Users WHERE IsDeleted = 0 ORDER BY Created"
            });
            // Has no Group or SortIndex, unlike the two reports above. It takes @userName and
            // @para, the ID number, as SQL parameters instead of placeholders, and stamps the
            // print time with SQLite's strftime in local time.
            db.Reports.Add(new Report
            {
                Id = Guid.NewGuid(), Key = "ArchiveLabel", Title = "浆员标签",
                Sql = @"SELECT a.ArchiveCode AS 档案号, a.PlasmaCard AS 浆证号, p.Name AS 姓名, p.IDNum AS 身份证号,
    @userName AS 打印人, strftime('%Y-%m-%d %H:%M', 'now', 'localtime') AS 打印时间
FROM Archives a JOIN PersonalInfoes p ON p.Id = a.PersonalInfoId WHERE p.IDNum = @para"
            });
        }

        /// <summary>The collecting records of a plasma card (registrations with an exam or blood-test result),
        /// one printed page; CollectingRecordController fills in the placeholders.</summary>
        private const string CollectingRecordSql = @"SELECT r.SupplyNum, r.DateCollected, p.Name, p.IDNum, a.PlasmaCard, a.ArchiveCode,
    r.ExamResult, r.BloodTestResult, r.XRayResult, r.MedicalHistoryResult,
    '{operator}' AS Operator, {printpage} AS PrintPage, {printtype} AS PrintType, {updatetype} AS UpdateType
FROM Registrations r JOIN Archives a ON a.Id = r.ArchiveId JOIN PersonalInfoes p ON p.Id = a.PersonalInfoId
WHERE a.PlasmaCard = '{plasmacard}' AND r.IsCanceled = 0 AND (r.ExamResultId IS NOT NULL OR r.BloodTestResultId IS NOT NULL)
    AND ({printSelected} = 0 OR r.SupplyNum IN ({supplyNumList}))
ORDER BY r.DateCollected
LIMIT {pagesize} OFFSET max({pagenum} - 1, 0) * {pagesize}";
    }
}
