/*
 * Builds the application's single Ninject container and hands out view models and services from
 * it. ViewModelLocator is itself the kernel. Its constructor loads the assembly's modules, then
 * binds services, view models and views. Most services are singletons, and many view models and
 * views are transient. The static Instance reads the locator from the application resource
 * "Locator". OnStartup must run first: it activates every INeedStartup singleton, loads the
 * database and sets IoCLoaded. RunStartuAfterMainWindowLoaded runs the post-window tasks later,
 * and Cleanup disposes IDisposable bindings at shutdown. Property getters resolve through Get<T>,
 * so their lifetime follows each binding's scope.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Waf.Applications;
using System.Waf.Applications.Services;
using System.Waf.Presentation;
using System.Waf.Presentation.Services;
using System.Windows;
using System.Windows.Threading;

using Alnotor.Core;
using Alnotor.Core.Services;
using Alnotor.RFID.KIZ.IO;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.View.Abstract.KIZ;
using Alnotor.RFID.KIZ.WPF.View.Abstract.Marking;
using Alnotor.RFID.KIZ.WPF.View.Abstract.Moves;
using Alnotor.RFID.KIZ.WPF.View.Abstract.Sales;
using Alnotor.RFID.KIZ.WPF.View.Abstract.Store;
using Alnotor.RFID.KIZ.WPF.View.Dialogs;
using Alnotor.RFID.KIZ.WPF.View.KIZ;
using Alnotor.RFID.KIZ.WPF.View.Marking;
using Alnotor.RFID.KIZ.WPF.View.Moves;
using Alnotor.RFID.KIZ.WPF.View.Sales;
using Alnotor.RFID.KIZ.WPF.View.Store;
using Alnotor.RFID.KIZ.WPF.View.Tracing;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs;
using Alnotor.RFID.KIZ.WPF.ViewModel.KIZ;
using Alnotor.RFID.KIZ.WPF.ViewModel.Marking;
using Alnotor.RFID.KIZ.WPF.ViewModel.Moves;
using Alnotor.RFID.KIZ.WPF.ViewModel.Sales;
using Alnotor.RFID.KIZ.WPF.ViewModel.Store;
using Alnotor.RFID.KIZ.WPF.ViewModel.Tracing;
using GalaSoft.MvvmLight;

using Ninject;
using Ninject.Parameters;
using Message = System.Waf.Presentation.Services.MessageService;

namespace Alnotor.RFID.KIZ.WPF.ViewModel
{
    /// <summary>
    /// Inherits StandardKernel, so the locator is the container itself: Bind, Get and GetAll are
    /// called on it directly, and Ninject's implicit self-binding of concrete classes also applies
    /// to types not bound here.
    /// </summary>
    public class ViewModelLocator : StandardKernel
    {
        /// <summary>
        /// Cache for Instance; it stays null until a lookup of the "Locator" resource yields a
        /// ViewModelLocator.
        /// </summary>
        private static ViewModelLocator _instance;

        /// <summary>
        /// Runs when the XAML resource is created. In design mode it returns before any binding, so
        /// a designer instance can resolve only what Ninject can self-bind, and
        /// Gs1Template_f08_0201_CheckAutoApply stays false.
        /// </summary>
        public ViewModelLocator()
        {
            //Note: To prevent the loading of the IoC container in design mode, we check here if we are in design mode.
            if(ViewModelBase.IsInDesignModeStatic)
                return;
            // Loads Ninject modules found in the executing assembly before the explicit bindings
            // below. IDatabase is an interface that is resolved here but has no binding in this
            // constructor, so it must come from such a module.
            Load(new[] { Assembly.GetExecutingAssembly() });

            //Note: The rest of the application's services and view models will be loaded manually. 
            Bind<IUpdateSettingsService>().To<Services.UpdateSettingsService>().InSingletonScope();
            // The alias Message refers to System.Waf's MessageService, so dialogs go through the
            // WAF implementation.
            Bind<IMessageService>().To<Message>().InSingletonScope();
            Bind<IFileDialogService>().To<FileDialogService>().InSingletonScope();
            Bind<IDispatcherService>().To<DispatcherService>().InSingletonScope();
            Bind<IZipService>().To<ZipService>().InSingletonScope();
            Bind<IRfidService>().To<RfidService>().InSingletonScope();
            Bind<ILicenseService>().To<LicenseService>().InSingletonScope();
            Bind<IExportService>().To<IO.ExportService>().InSingletonScope();
            // The addresses of the exchange services are read from the settings of the profile.
            Bind<IExchangeSettings>().ToMethod(x => KIZSettings.Instance);
            Bind<IShowContentService>().To<ShowContentService>().InSingletonScope();
            Bind<IGs1LowLevelInteractionService>().To<GS1IOLowLevelInteractionService>().InSingletonScope();
            // Binding several interfaces in one call makes Ninject share one singleton among them.
            // OnStartup's GetAll<INeedStartup> therefore creates the same GS1ExchangeService
            // object later injected as IGS1ExchangeService.
            Bind<IGS1ExchangeService, INeedStartup>().To<GS1ExchangeService>().InSingletonScope();
            Bind<IMarkingExchangeService, INeedStartup>().To<MarkingExchangeService>().InSingletonScope();

            // Read once while the container is built; a later change to the setting does not reach
            // this property unless code assigns it.
            this.Gs1Template_f08_0201_CheckAutoApply = ConfigBase<KIZSettings>.Instance.Gs1Template_f08_0201_CheckAutoApply();
            // The GS1 Excel implementation is picked once, from the setting's value at
            // construction. Changing Gs1Template_f08_0201_Use afterwards has no effect until a new
            // locator is built.
            if (ConfigBase<KIZSettings>.Instance.Gs1Template_f08_0201_Use)
                Bind<IGS1ExcelService>().To<Gs1ExcelService_f08_0201>().InSingletonScope();
            else
                Bind<IGS1ExcelService>().To<GS1ExcelService>().InSingletonScope();

            Bind<IExcelService>().To<ExcelService>().InSingletonScope();
            Bind<ILabelPrintingService>().To<LabelPrintingService>().InSingletonScope();
            
            Bind<IMarkingInteractionService>().To<MarkingInteractionService>().InSingletonScope();
            Bind<IMarkingWebInteractionService>().To<MarkingWebInteractionService>().InSingletonScope();
            Bind<INotificationService>().To<NotificationService>().InSingletonScope();
            // WaitingService is the one binding shown that lists IDisposable, so Cleanup reaches
            // it; as a shared singleton, the object disposed is the one injected as
            // IWaitingService.
            Bind<IWaitingService, INeedStartup,IDisposable>().To<WaitingService>().InSingletonScope();
            // Listing INeedStartup makes OnStartup construct this service eagerly instead of
            // waiting for first injection.
            Bind<INeedStartup, IDocumentWhichCanExchangeProcessService>().To<DocumentWhichCanExchangeProcessService>().InSingletonScope();
            Bind<IImportTsdMarkingDocumentService>().To<ImportTsdMarkingDocumentService>().InSingletonScope();
            Bind<IMarkingQueueService>().To<MarkingQueueService>().InSingletonScope();
            Bind<IAlnotorInteractionService>().To<AlnotorInteractionService>().InSingletonScope();
            Bind<IVerificationService>().To<VerificationService>().InSingletonScope();
            // Picked up by RunStartuAfterMainWindowLoaded, which calls Run on it only after the
            // main window is loaded.
            Bind<IStartupAfterMainWindowLoaded>().To<AdminVerificationStartupService>().InSingletonScope();
            // View models with InSingletonScope keep their state for the whole session; for
            // example, Declaration returns the same object on every read.
            Bind<DeclarationViewModel>().ToSelf().InSingletonScope();
            // Bindings with no scope are transient: every Get or injection builds a fresh
            // instance. Reading the Warehouse property twice gives two different
            // WarehouseViewModel objects.
            Bind<KIZListViewModel>().ToSelf();
            Bind<DressViewModel>().ToSelf().InSingletonScope();
            Bind<WarehouseViewModel>().ToSelf();
            Bind<SalesMainViewModel>().ToSelf().InSingletonScope();
            Bind<MenuViewModel>().ToSelf().InSingletonScope();
            Bind<ShellViewViewModel>().ToSelf().InSingletonScope();
            Bind<StartScreenViewModel>().ToSelf().InSingletonScope();
            Bind<LeftMenuFavoriteViewModel>().ToSelf();
            Bind<SummaryViewModel>().ToSelf();
            Bind<SalesReestrViewModel>().ToSelf();
            Bind<NewSalesDocumentViewModel>().ToSelf();
            Bind<TodaysTransactionsViewModel>().ToSelf();
            Bind<FixerViewModel>().ToSelf();
            Bind<StoreListViewModel>().ToSelf();
            Bind<StoreMovementListViewModel>().ToSelf();
            Bind<LeftMenuMainViewModel>().ToSelf();
            Bind<MarkingPositionsViewModel>().ToSelf();
            Bind<SalesPositionsViewModel>().ToSelf();
            Bind<KIZDocumentsViewModel>().ToSelf();
            Bind<MarkingRejectViewModel>().ToSelf();
            Bind<UnMarkingRejectViewModel>().ToSelf();
            Bind<SalesReturnReestrViewModel>().ToSelf();
            Bind<OrganizationListViewModel>().ToSelf();
            Bind<OrganizationViewModel>().ToSelf();
            Bind<MovesDocumentViewModel>().ToSelf();
            Bind<MovesDocumentListViewModel>().ToSelf();
            Bind<IncomingMovesDocumentViewModel>().ToSelf();
            Bind<IncomingMovesDocumentListViewModel>().ToSelf();
            Bind<SalesReturnDocumentViewModel>().ToSelf();
            Bind<MarkingRejectDocumentViewModel>().ToSelf();
            Bind<UnMarkingRejectDocumentViewModel>().ToSelf();
            Bind<CreateDressModelTemplateViewModel>().ToSelf();
            Bind<AddToWarehouseViewModel>().ToSelf();
            Bind<GetSpecificModelFromTemplateViewModel>().ToSelf();
            Bind<GetSizeViewModel>().ToSelf();
            Bind<GetColorViewModel>().ToSelf();
            Bind<GetObjectViewModel>().ToSelf();
            Bind<AddNewEntityViewModel>().ToSelf();
            Bind<MarkingViewModel>().ToSelf();
            Bind<MarkingDocumentsViewModel>().ToSelf();
            Bind<MarkingDocumentsTsdViewModel>().ToSelf();
            Bind<AddKIZRangeViewModel>().ToSelf();
            Bind<ImportDressModelsViewModel>().ToSelf();
            Bind<ExportDressModelsViewModel>().ToSelf();
            Bind<AddFurTypeViewModel>().ToSelf();
            Bind<DressModelViewViewModel>().ToSelf();
            Bind<ProcessGtinOnlineViewModel>().ToSelf();
            Bind<ProcessGtinOnlineBreakViewModel>().ToSelf();
            Bind<WarehouseItemViewViewModel>().ToSelf();
            Bind<AddKIZByOneViewModel>().ToSelf();
            Bind<SettingsWizardViewModel>().ToSelf();
            Bind<ReaderSearchingViewModel>().ToSelf();
            Bind<SettingsViewModel>().ToSelf();
            Bind<ReaderWritingViewModel>().ToSelf();
            Bind<ReaderReadingViewModel>().ToSelf();
            Bind<KizSelectViewModel>().ToSelf();
            Bind<AddStoreViewModel>().ToSelf();
            Bind<RemainMovementViewModel>().ToSelf();
            Bind<AddStoreMovementViewModel>().ToSelf();
            Bind<DocsExchangeViewForGISMViewModel>().ToSelf();
            Bind<OrganizationSelectViewModel>().ToSelf();
            Bind<PublicAllModelsViewModel>().ToSelf();
            Bind<MessageBoxWithCheckBoxViewModel>().ToSelf();
            Bind<GismKizSyncItemViewModel>().ToSelf();
            Bind<GismKizSyncSessionViewModel>().ToSelf();
            Bind<TracingWindowViewModel>().ToSelf();
            Bind<ManufacturerEditViewModel>().ToSelf();
            Bind<Gs1TaskExchangeViewModel>().ToSelf();
            Bind<AdminVerificationViewModel>().ToSelf();
            Bind<AdminVerificationForCurrentAdminViewModel>().ToSelf();
            
            
            //View
            Bind<IWarehouse>().To<View.Warehouse>();
            // Only a few views, such as SalesMainView, License and StartScreen, are singletons;
            // the other view bindings create a new window or control on each request.
            Bind<ISalesView>().To<SalesMainView>().InSingletonScope();
            Bind<ILicense>().To<License>().InSingletonScope();
            Bind<IKIZList>().To<KIZList>();
            Bind<IStartScreen>().To<StartScreen>().InSingletonScope();
            // Resolved on each request from the current main window; the result is null if no
            // window is set yet or the window is not a MainWindow.
            Bind<IShellView>().ToMethod(x => Application.Current.MainWindow as MainWindow);
            Bind<ILeftMenuFavoriteView>().To<LeftMenuFavoriteFavoriteView>();
            Bind<ISummaryView>().To<SummaryView>();
            Bind<ISalesReestrView>().To<SalesReestrView>();
            Bind<INewSalesDocument>().To<NewSalesDocumentView>();
            Bind<ITodaysTransactionView>().To<TodaysTransactionView>();
            Bind<IFixerView>().To<FixerView>();
            Bind<IStoreList>().To<StoreListView>();
            Bind<IStoreMovementListView>().To<StoreMovementListView>();
            Bind<IStoreMovementMainView>().To<StoreMovementMainView>();
            Bind<ISalesPositionsView>().To<SalesPositionsView>();
            Bind<IKIZDocumentsView>().To<KIZDocumentsView>();
            Bind<IMarkingRejectView>().To<MarkingRejectView>();
            Bind<IUnMarkinRejectView>().To<UnMarkinRejectView>();
            Bind<ISalesReturnReestrView>().To<SalesReturnReestrView>();
            Bind<IOrganizationListView>().To<OrganizationListView>();
            Bind<IMovesDocumentView>().To<MovesDocumentView>();
            Bind<IMovesDocumentListView>().To<MovesDocumentListView>();
            Bind<IIncomingMovesDocumentView>().To<IncomingMovesDocumentView>();
            Bind<IIncomingMovesDocumentListView>().To<IncomingMovesDocumentListView>();
            Bind<ISalesReturnDocument>().To<SalesReturnDocumentView>();
            Bind<ITracingWindow>().To<TracingWindow>();
            Bind<IMarkingRejectDocumentView>().To<MarkingRejectDocumentView>();
            Bind<IUnMarkingRejectDocumentView>().To<UnMarkingRejectDocumentView>();
            Bind<IAddToWarehouse>().To<AddToWarehouse>();
            Bind<ICreateDressModelTemplate>().To<CreateDressModelTemplate>();
            Bind<IGetSpecificModelFromTemplate>().To<GetSpecificModelFromTemplate>();
            Bind<IGetSize>().To<SizeSelection>();
            Bind<IGetColor>().To<ColorSelection>();
            Bind<IGetObject>().To<GetObject>();
            Bind<IAddNewEntity>().To<AddNewEntity>();
            Bind<IMarking>().To<View.Dialogs.Marking>();
            Bind<IMarkingDocuments>().To<MarkingDocumentsView>();
            Bind<IMarkingDocumentsTsd>().To<MarkingDocumentsTsdView>();
            Bind<IReaderSearching>().To<ReaderSearching>();
            Bind<IReaderWriting>().To<ReaderWriting>();
            Bind<IReaderReading>().To<ReaderReading>();
            Bind<ISettings>().To<Settings>();
            Bind<IAddKIZRange>().To<AddKIZRange>();
            Bind<IImportDressModels>().To<View.Import.ImportDressModels>();
            Bind<IExportDressModels>().To<View.Export.ExportDressModels>();
            Bind<IAddFurType>().To<AddFurType>();
            Bind<IDressModelView>().To<DressModelView>();
            Bind<IProcessGtinOnline>().To<ProcessGtinOnline>();
            Bind<IProcessGtinOnlineBreak>().To<ProcessGtinOnlineBreak>();
            Bind<IWarehouseItemView>().To<WarehouseItemView>();
            Bind<IAddKIZByOne>().To<AddKIZByOne>();
            Bind<ISettingsWizard>().To<SettingsWizard>();
            Bind<IWaiting>().To<Waiting>();
            Bind<IKizSelectView>().To<KizSelectView>();
            Bind<IStoreAddView>().To<AddStoreView>();
            Bind<IRemainMovementView>().To<RemainMovementView>();
            Bind<IStoreMovement>().To<AddStoreMovement>();
            Bind<IMarkingPositionsView>().To<MarkingPositionsView>();
            Bind<IOrganizationView>().To<OrganizationView>();
            Bind<IOrganizationSelectView>().To<OrganizationSelectView>();
            Bind<IDocsExchangeViewForGISM>().To<DocsExchangeViewForGISM>();
            Bind<IPublicAllModels>().To<PublicAllModelsView>();
            Bind<IMessageBoxWithCheckBoxView>().To<MessageBoxWithCheckBoxView>();
            Bind<IRequestQuantityView>().To<RequestQuantityView>();
            Bind<IGismKizSyncItemView>().To<GismKizSyncItemView>();
            Bind<IGismKizSyncSessionView>().To<GismKizSyncSessionView>();
            Bind<IAdminModeVerification>().To<AdminModeVerificationView>();
            Bind<IManufacturerEditView>().To<ManufacturerEditView>();
            Bind<IGS1TaskExchangeView>().To<GS1TaskExchangeView>();
            Bind<IListViewEdit>().To<View.Controls.ComboBoxWithAdding>();
        }


        /// <summary>
        /// Lazily fetches the locator declared in application resources under "Locator" and caches
        /// it. If that lookup yields null, the next access tries again.
        /// </summary>
        public static ViewModelLocator Instance => (_instance) ??
                                                   (_instance = Application.Current.Resources["Locator"] as ViewModelLocator);


        /// <summary>
        /// Each of these getters calls Get&lt;T&gt; on every read, so whether bindings return
        /// shared or new objects depends on the scope chosen in the constructor.
        /// </summary>
        public MenuViewModel Menu => this.Get<MenuViewModel>();
        public ShellViewViewModel Shell => this.Get<ShellViewViewModel>();
        public StartScreenViewModel StartScreen => this.Get<StartScreenViewModel>();
        /// <summary>
        /// IDatabase is resolved only through modules loaded by Load, since the constructor itself
        /// binds no IDatabase.
        /// </summary>
        public IDatabase Database => this.Get<IDatabase>();
        public CreateDressModelTemplateViewModel CreateDressModelTemplate => this.Get<CreateDressModelTemplateViewModel>();
        public ImportDressModelsViewModel ImportDressModels => this.Get<ImportDressModelsViewModel>();
        public ExportDressModelsViewModel ExportDressModels => this.Get<ExportDressModelsViewModel>();
        public AddNewEntityViewModel AddNewEntity => this.Get<AddNewEntityViewModel>();
        public DeclarationViewModel Declaration => this.Get<DeclarationViewModel>();
        public DressViewModel DressModels => this.Get<DressViewModel>();
        public WarehouseViewModel Warehouse => this.Get<WarehouseViewModel>();

        /// <summary>
        /// LicenseViewModel has no explicit binding here, so Ninject self-binds it implicitly and
        /// each read yields a new instance.
        /// </summary>
        public LicenseViewModel License => this.Get<LicenseViewModel>();
        public AddFurTypeViewModel AddFurType => this.Get<AddFurTypeViewModel>();
        public AddKIZRangeViewModel AddKIZRange => this.Get<AddKIZRangeViewModel>();
        public GetSpecificModelFromTemplateViewModel GetSpecificModelFromTemplate => this.Get<GetSpecificModelFromTemplateViewModel>();
        public GetSizeViewModel GetSize => this.Get<GetSizeViewModel>();

        /// <summary>
        /// Static, so it acts on the resource-backed Instance rather than on any other kernel.
        /// </summary>
        public static void Cleanup()
        {
            // GetAll resolves every IDisposable binding, which may construct objects that were
            // never used just to dispose them. ToList collects them all before the first Dispose
            // call.
            Instance.GetAll<IDisposable>().ToList().ForEach(x => x.Dispose());
        }

        /// <summary>
        /// True only after OnStartup has activated startup services and LoadAll has returned. If
        /// either step throws, it stays false.
        /// </summary>
        public static bool IoCLoaded { get; private set; }


        /// <summary>
        /// Order matters: the locator must exist, then INeedStartup singletons are constructed,
        /// then the database loads, and only then is IoCLoaded set.
        /// </summary>
        public static void OnStartup()
        {
            //activate ViewModelLocator's static field
            Instance.ToString();
            
            //start all launch task 
            Instance.GetAll<INeedStartup>().ToList();
            // Runs after the startup services are constructed, so their constructors cannot rely
            // on data that LoadAll brings in.
            Instance.GetInstance<IDatabase>().LoadAll();
            IoCLoaded = true;
        }

        /// <summary>
        /// An instance method that still works through the static Instance, so it acts on the
        /// resource locator even when called on another object.
        /// </summary>
        public void RunStartuAfterMainWindowLoaded()
        {
            // Resolving every startup into a list first means all of them are constructed before
            // any Run executes.
            var startups = Instance.GetAll<IStartupAfterMainWindowLoaded>().ToList();

            foreach (var startup in startups)
            {
                // Runs each startup in the order GetAll returns them; an exception stops the
                // remaining ones.
                startup.Run();
            }
        }


        /// <summary>
        /// Gives other classes in this assembly typed access to the kernel; like Get&lt;T&gt;, it
        /// throws Ninject's activation exception when no binding or self-binding can supply T.
        /// </summary>
        internal T GetInstance<T>()
        {
            return this.Get<T>();
        }

        /// <summary>
        /// Both properties are transient, so each read builds a new verification view model.
        /// </summary>
        public AdminVerificationViewModel AdminModeViewModel => this.Get<AdminVerificationViewModel>();
        public AdminVerificationForCurrentAdminViewModel AdminModeForAdminViewModel => this.Get<AdminVerificationForCurrentAdminViewModel>();

        /// <summary>
        /// Получает или устанавливает значение, указывающее, будет ли автоматом применяться шаблон Gs1, если он успешно загружен.
        /// </summary>
        public bool Gs1Template_f08_0201_CheckAutoApply
        {
            // Assigned once in the constructor from KIZSettings; the public setter changes only
            // this flag and leaves the already chosen IGS1ExcelService binding as it is.
            get;
            set;
        }
        
    }
}
