/*
 * Main-menu commands. The constructor builds every command at once, but the view models behind
 * them are resolved from the locator only when a command runs, through Get and Main. Most commands
 * either put a screen into the main content area with a title or open a dialog or window. Backup
 * judges success by counting the files in the backup folder before and after the database call.
 * Restore asks for a file and then for a confirmation before it replaces the data.
 */
using System;
using System.Waf.Applications.Services;
using System.Windows;
using System.Windows.Input;
using Alnotor.Core;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View;
using Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs;
using Alnotor.RFID.KIZ.WPF.ViewModel.KIZ;
using Alnotor.RFID.KIZ.WPF.ViewModel.Moves;
using Alnotor.RFID.KIZ.WPF.ViewModel.Sales;
using Alnotor.RFID.KIZ.WPF.ViewModel.Store;
using Alnotor.RFID.KIZ.WPF.ViewModel.Tracing;
using GalaSoft.MvvmLight.Command;
using Microsoft.Win32;

namespace Alnotor.RFID.KIZ.WPF.ViewModel
{
    /// <summary>
    /// The main menu: a command for every screen that no other screen opens. Screens are taken
    /// from the locator on each call, so a transient view model gives a fresh screen.
    /// </summary>
    public class MenuViewModel
    {
        /// <summary>
        /// Puts a view into the main content area under a title. Main, ShowModelsBook and
        /// ProductsCommand use it.
        /// </summary>
        private readonly IShowContentService _showContentService;
        /// <summary>
        /// Only Backup and Restore use this, to report results and to ask the user before a
        /// restore.
        /// </summary>
        private readonly IMessageService _messageService;

        public MenuViewModel(IShowContentService showContentService, IMessageService messageService)
        {
            _showContentService = showContentService;
            _messageService = messageService;

            // Склад и КИЗ
            WarehouseCommand = Main<WarehouseViewModel>("Склад");
            // The models book reuses the warehouse add screen in a different mode. See
            // ShowModelsBook.
            ModelsBookCommand = new RelayCommand(ShowModelsBook);
            KIZListCommand = Main<KIZListViewModel>("Сейф");
            KIZDocumentsCommand = Main<KIZDocumentsViewModel>("Документы КИЗ");
            KizSyncSessionsCommand = new RelayCommand(() => Get<GismKizSyncSessionViewModel>().ShowDialog());
            // Both marking commands open the same MarkingViewModel dialog with the same first two
            // arguments. Only the product type passed as the third argument differs.
            MarkingCommissionedCommand = new RelayCommand(() => Get<MarkingViewModel>().ShowDialog(null, false, MarkingItemProductType.Commissioned));
            MarkingReturnedWithoutKizCommand = new RelayCommand(() => Get<MarkingViewModel>().ShowDialog(null, false, MarkingItemProductType.ReturnedWithoutKIZ));
            MarkingDocumentsCommand = new RelayCommand(() => Get<MarkingDocumentsViewModel>().ShowDialog());
            MarkingDocumentsTsdCommand = new RelayCommand(() => Get<MarkingDocumentsTsdViewModel>().ShowDialog());
            // This view is created directly rather than through the locator, so each run builds a
            // new ProductsView.
            ProductsCommand = new RelayCommand(() => _showContentService.ShowAsMain(new ProductsView(), "Список изделий"));

            // Продажи и перемещения
            SalesCommand = Main<SalesMainViewModel>("Продажи");
            MovesCommand = Main<MovesDocumentListViewModel>("Отгрузки");
            IncomingMovesCommand = Main<IncomingMovesDocumentListViewModel>("Входящие отгрузки");
            StoresCommand = Main<StoreListViewModel>("Магазины");
            StoreMovementsCommand = Main<LeftMenuMainViewModel>("Перемещения");
            OrganizationsCommand = Main<OrganizationListViewModel>("Контрагенты");

            // Обмен
            DocsExchangeCommand = new RelayCommand(() => Get<DocsExchangeViewForGISMViewModel>().ShowTrainDialog());
            GtinForAllModelsCommand = new RelayCommand(() => Get<ProcessGtinOnlineViewModel>().ShowDialog());
            // Fetching all models from GS1 is started through StartScreenViewModel, resolved from
            // the locator like the other screens.
            AllModelsFromGs1Command = new RelayCommand(() => Get<StartScreenViewModel>().GetAllModelsFromGS1());
            PublishModelsCommand = new RelayCommand(() => Get<PublicAllModelsViewModel>().ShowDialog());
            Gs1TasksCommand = new RelayCommand(() => Get<Gs1TaskExchangeViewModel>().Show());
            ExportModelsCommand = new RelayCommand(() => Get<ExportDressModelsViewModel>().ShowTrainDialog());

            // Сервис
            SettingsCommand = Main<SettingsViewModel>("Настройки");
            LicenseCommand = Main<LicenseViewModel>("Лицензия");
            FixerCommand = new RelayCommand(() => Get<FixerViewModel>().ShowDialogWindow());
            BackupCommand = new RelayCommand(Backup);
            RestoreCommand = new RelayCommand(Restore);
            TracingCommand = new RelayCommand(() => Get<TracingWindowViewModel>().Show());
            // The about window is owned by the main window and shown modally, so the menu waits
            // until it is closed.
            AboutCommand = new RelayCommand(() => new AboutWindow { Owner = Application.Current.MainWindow }.ShowDialog());
        }

        public ICommand WarehouseCommand { get; }
        public ICommand ModelsBookCommand { get; }
        public ICommand KIZListCommand { get; }
        public ICommand KIZDocumentsCommand { get; }
        public ICommand KizSyncSessionsCommand { get; }
        public ICommand MarkingCommissionedCommand { get; }
        public ICommand MarkingReturnedWithoutKizCommand { get; }
        public ICommand MarkingDocumentsCommand { get; }
        public ICommand MarkingDocumentsTsdCommand { get; }
        public ICommand ProductsCommand { get; }
        public ICommand SalesCommand { get; }
        public ICommand MovesCommand { get; }
        public ICommand IncomingMovesCommand { get; }
        public ICommand StoresCommand { get; }
        public ICommand StoreMovementsCommand { get; }
        public ICommand OrganizationsCommand { get; }
        public ICommand DocsExchangeCommand { get; }
        public ICommand GtinForAllModelsCommand { get; }
        public ICommand AllModelsFromGs1Command { get; }
        public ICommand PublishModelsCommand { get; }
        public ICommand Gs1TasksCommand { get; }
        public ICommand ExportModelsCommand { get; }
        public ICommand SettingsCommand { get; }
        public ICommand LicenseCommand { get; }
        public ICommand FixerCommand { get; }
        public ICommand BackupCommand { get; }
        public ICommand RestoreCommand { get; }
        public ICommand TracingCommand { get; }
        public ICommand AboutCommand { get; }

        /// <summary>
        /// A plain locator lookup. Whether a call returns a new instance or a shared one depends on
        /// how T is registered, not on this method.
        /// </summary>
        private static T Get<T>()
        {
            return ViewModelLocator.Instance.GetInstance<T>();
        }

        /// <summary>
        /// A command that shows the view of a new T as the main content.
        /// </summary>
        private ICommand Main<T>(string title) where T : System.Waf.Applications.ViewModel
        {
            // T is resolved inside the lambda, so the lookup happens each time the command
            // executes and not when the command is created.
            return new RelayCommand(() => _showContentService.ShowAsMain(Get<T>().View, title));
        }

        private void ShowModelsBook()
        {
            var viewModel = Get<AddToWarehouseViewModel>();
            // The flag is set on the instance just taken from the locator, before its View is
            // handed to the content service.
            viewModel.IsDialog = true;
            _showContentService.ShowAsMain(viewModel.View, "Справочник моделей");
        }

        private void Backup()
        {
            // DoBackup only logs a failure, so the copy is looked for in the backup folder.
            var folder = KIZApp.Instance.BackupFolder;
            // For example, if the folder holds 3 files before the call and 4 after, the success
            // message is shown. If it still holds 3, the error points to the program log.
            var before = System.IO.Directory.GetFiles(folder).Length;
            Get<IDatabase>().DoBackup();
            if (System.IO.Directory.GetFiles(folder).Length > before)
                _messageService.ShowMessage("Резервная копия базы данных сохранена в папку " + folder);
            else
                _messageService.ShowError("Не удалось сохранить резервную копию базы данных, подробности в журнале программы.");
        }

        private void Restore()
        {
            var dialog = new OpenFileDialog
            {
                Title = "Восстановление базы данных из резервной копии",
                Filter = "База данных (*.sdf)|*.sdf",
                InitialDirectory = KIZApp.Instance.BackupFolder
            };
            // OpenFileDialog.ShowDialog returns bool?. Comparing with true treats both false and
            // null as a cancel.
            if (dialog.ShowDialog() != true)
                return;
            // Answering No leaves the current database untouched. The chosen file is only used
            // after a Yes.
            if (!_messageService.ShowYesNoQuestion("Текущие данные будут заменены данными из копии. Продолжить?"))
                return;
            // The full path of the chosen .sdf file goes to the database service, which replaces
            // the current data with it.
            Get<IDatabase>().DoRestore(dialog.FileName);
        }
    }
}
