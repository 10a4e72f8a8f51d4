/*
 * The single place where callers obtain a service through its interface. Each method constructs a
 * new service object on every call and passes the acting user's id to its constructor; nothing is
 * cached or shared between calls. Leaving userId out gives default(Guid), which is Guid.Empty.
 */
using System;
using CALNELIA.Service.Interface;
using CALNELIA.Service.Material.Devices;
using CALNELIA.Service.Plasma;
using CALNELIA.Service.Report;
using CALNELIA.Service.UserMgm;

namespace CALNELIA.Service
{
    /// <summary>Creates the services; userId is the user they act for (Guid.Empty when none).</summary>
    public static class ServiceManagerFactory
    {
        /// <summary>
        /// Every factory below has the same form: it returns the interface and passes the optional
        /// userId unchanged to the service constructor. For the ServiceBase services shown here,
        /// that id only sets the OperatorId of each context they open.
        /// </summary>
        public static IUserManagementService CreateUserManagementService(Guid userId = default(Guid)) => new UserManagementService(userId);
        public static IRoleService CreateRoleService(Guid userId = default(Guid)) => new RoleService(userId);
        /// <summary>
        /// This userId is the acting user. GetUserPowers takes the user to look up as its own
        /// argument, so the two may differ.
        /// </summary>
        public static IPowerService CreatePowerService(Guid userId = default(Guid)) => new PowerService(userId);
        /// <summary>
        /// GetMenu likewise takes the user whose menu is built as an argument; the factory's userId
        /// only marks the operator.
        /// </summary>
        public static IMenuService CreateMenuService(Guid userId = default(Guid)) => new MenuService(userId);
        public static IDeptService CreateDeptService(Guid userId = default(Guid)) => new DeptService(userId);
        public static ITitleService CreateTitleService(Guid userId = default(Guid)) => new TitleService(userId);
        /// <summary>
        /// Setting getters called with a default dto may insert a missing row, through a context
        /// that carries this userId as OperatorId.
        /// </summary>
        public static ISettingService CreateSettingService(Guid userId = default(Guid)) => new SettingService(userId);
        public static IConfigurationService CreateConfigurationService(Guid userId = default(Guid)) => new ConfigurationService(userId);
        /// <summary>
        /// This service runs report SQL read from the Reports table through its own context, with
        /// the same operator id.
        /// </summary>
        public static IReportDataService CreateReportDataService(Guid userId = default(Guid)) => new ReportDataService(userId);
        public static ISysOptionLogService CreateSysOptionLogService(Guid userId = default(Guid)) => new SysOptionLogService(userId);
        public static IPhysicalExaminationService CreatePhysicalExaminationService(Guid userId = default(Guid)) => new PhysicalExaminationService(userId);
        public static IArchiveService CreateArchiveService(Guid userId = default(Guid)) => new ArchiveService(userId);
        public static IRegistrationService CreateRegistrationService(Guid userId = default(Guid)) => new RegistrationService(userId);
        public static ICategoryService CreateCategoryService(Guid userId = default(Guid)) => new CategoryService(userId);
        public static IProducerService CreateProducerService(Guid userId = default(Guid)) => new ProducerService(userId);
        public static IVaccineService CreateVaccineService(Guid userId = default(Guid)) => new VaccineService(userId);
        public static IInventoryService CreateInventoryService(Guid userId = default(Guid)) => new InventoryService(userId);
        public static IRepositoryService CreateRepositoryService(Guid userId = default(Guid)) => new RepositoryService(userId);
        public static IRepositoryInService CreateRepositoryInService(Guid userId = default(Guid)) => new RepositoryInService(userId);
        public static IStationInfoService CreateStationInfoService(Guid userId = default(Guid)) => new StationInfoService(userId);
        public static IColdChainRecordService CreateColdChainRecordService(Guid userId = default(Guid)) => new ColdChainRecordService(userId);
        public static IImportService CreateImportService(Guid userId = default(Guid)) => new ImportService(userId);
        public static IDeviceInfoService CreateDeviceInfoService(Guid userId = default(Guid)) => new DeviceInfoService(userId);
        public static IDeviceAcceptService CreateDeviceAcceptService(Guid userId = default(Guid)) => new DeviceAcceptService(userId);
        public static IDeviceCheckService CreateDeviceCheckService(Guid userId = default(Guid)) => new DeviceCheckService(userId);
        public static IGoodsService CreateGoodsService(Guid userId = default(Guid)) => new GoodsService(userId);
        public static IRepositoryOutService CreateRepositoryOutService(Guid userId = default(Guid)) => new RepositoryOutService(userId);
        public static IPurchasePlanService CreatePurchasePlanService(Guid userId = default(Guid)) => new PurchasePlanService(userId);
        public static IRecentPhotoService CreateRecentPhotoService(Guid userId = default(Guid)) => new RecentPhotoService(userId);
        public static IFaceDiscernRecordService CreateFaceDiscernRecordService(Guid userId = default(Guid)) => new FaceDiscernRecordService(userId);
        public static IPlasmaService CreatePlasmaService(Guid userId = default(Guid)) => new PlasmaService(userId);
        public static IRejectPlasmaReasonService CreateRejectPlasmaReasonService(Guid userId = default(Guid)) => new RejectPlasmaReasonService(userId);
        public static IBloodSpepService CreateBloodSpepService(Guid userId = default(Guid)) => new BloodSpepService(userId);
        public static IPlasmaStatusHandleService CreatePlasmaStatusHandleService(Guid userId = default(Guid)) => new PlasmaStatusHandleService(userId);
        public static IElectrocardiogramService CreateIElectrocardiogramService(Guid userId = default(Guid)) => new ElectrocardiogramService(userId);
        public static ISamplingService CreateSamplingService(Guid userId = default(Guid)) => new SamplingService(userId);
        public static IQuickCheckResultService CreateQuickCheckResultService(Guid userId = default(Guid)) => new QuickCheckResultService(userId);
        public static IAppointmentService CreateAppointmentService(Guid userId = default(Guid)) => new AppointmentService(userId);
        public static ICollectingReactionService CreateCollectingReactionService(Guid userId = default(Guid)) => new CollectingReactionService(userId);
        public static IInjectInfoService CreateInjectInfoService(Guid userId = default(Guid)) => new InjectInfoService(userId);
        public static ITCUTestService CreateTCUTestService(Guid userId = default(Guid)) => new TCUTestService(userId);
        public static IHBsAgAntibodyRecordService CreateHBsAgAntibodyRecordService(Guid userId = default(Guid)) => new HBsAgAntibodyRecordService(userId);
        public static ICardService CreateCardService(Guid userId = default(Guid)) => new CardService(userId);
        public static IModifiedPlasmaStatusService CreateModifiedPlasmaStatusService(Guid userId = default(Guid)) => new ModifiedPlasmaStatusService(userId);
        public static IBloodSampleHBService CreateBloodSampleHBService(Guid userId = default(Guid)) => new BloodSampleHBService(userId);
        public static ITempBloodSampleService CreateTempBloodSampleService(Guid userId = default(Guid)) => new TempBloodSampleService(userId);
        public static IValidationService CreateValidationService(Guid userId = default(Guid)) => new ValidationService(userId);
        public static IScrapPlasmaService CreateScrapPlasmaService(Guid userId = default(Guid)) => new ScrapPlasmaService(userId);
        public static IUnqualifiedArchiveHandleResponseService CreateUnqualifiedArchiveHandleResponseService(Guid userId = default(Guid)) => new UnqualifiedArchiveHandleResponseService(userId);
        public static IUnqualifiedPlasmaHandleResponseService CreateUnqualifiedPlasmaHandleResponseService(Guid userId = default(Guid)) => new UnqualifiedPlasmaHandleResponseService(userId);
        public static ICanteenService CreateCanteenService(Guid userId = default(Guid)) => new CanteenService(userId);
        public static IPlasmaCardRecordService CreatePlasmaCardRecordService(Guid userId = default(Guid)) => new PlasmaCardRecordService(userId);
        public static IHBsAgAntibodyInjectService CreateHBsAgAntibodyInjectService(Guid userId = default(Guid)) => new HBsAgAntibodyInjectService(userId);
        public static IBiologicalResponseService CReateBiologicalResponseService(Guid userId = default(Guid)) => new BiologicalResponseService(userId);
        public static IArchiveInfoForReciveService CreateArchiveInfoForReciveService(Guid userId = default(Guid)) => new ArchiveInfoForReciveService(userId);
        public static IMicroplateDataService CreateMicroplateDataService(Guid userId = default(Guid)) => new MicroplateDataService(userId);
        public static IPackagingService CreatePackagingService(Guid userId = default(Guid)) => new PackagingService(userId);
        public static IQuickFreezeService CreateQuickFreezeService(Guid userId = default(Guid)) => new QuickFreezeService(userId);
        public static IWarehouseService CreateWarehouseService(Guid userId = default(Guid)) => new WarehouseService(userId);
        public static IPaymentService CreatePaymentService(Guid userId = default(Guid)) => new PaymentService(userId);
        public static IIntegralService CreateIntegralService(Guid userId = default(Guid)) => new IntegralService(userId);
        public static IAwardVindicateService CreateAwardVindicateService(Guid userId = default(Guid)) => new AwardVindicateService(userId);
        public static IMigrateArchiveService CreateMigrateArchiveService(Guid userId = default(Guid)) => new MigrateArchiveService(userId);
        public static IHistoryService CreateHistoryService(Guid userId = default(Guid)) => new HistoryService(userId);
    }
}
