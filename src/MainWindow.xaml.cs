/*
 * The shell: the main menu, the notices and the train of screens. It handles the events of
 * ShowContentService: a view shown as main content replaces every tab, a dialog is pushed on top.
 * It also shows the description of a new version and downloads and starts its installer.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using Alnotor.Infrastructure.CheckUpdate;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View;
using Alnotor.RFID.KIZ.WPF.ViewModel;

namespace Alnotor.RFID.KIZ.WPF
{
    public partial class MainWindow : Window, IShellView
    {
        private readonly ShellViewViewModel _shell;

        public MainWindow()
        {
            InitializeComponent();
            _shell = ViewModelLocator.Instance.Shell;
            DataContext = _shell;
            ViewModelLocator.Instance.GetInstance<IShowContentService>().ShowContent += ShowContentService_ShowContent;
            Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ShowAsMain(ViewModelLocator.Instance.StartScreen.View, "Начало работы");
            _shell.CheckUpdate(false);
        }

        private void ShowContentService_ShowContent(object sender, ShowContentEventArgs e)
        {
            if (e.Mode == ShowContentMode.ShowAsMain)
                ShowAsMain(e.View, null);
            else
                ApplicationCommands.Open.Execute(e.View, train);
        }

        private void ShowAsMain(object view, string title)
        {
            if (!string.IsNullOrEmpty(title) && view is DependencyObject)
                (view as DependencyObject).SetValue(TitleProperty, title);
            train.Items.Clear();
            _shell.CurrentView = view;
            ApplicationCommands.Open.Execute(view, train);
        }

        public void ShowDescription(SoftwareVersionDescription newVersionInfo)
        {
            new ShowDescriptionWindow { Owner = this, VersionInfo = newVersionInfo }.Show();
        }

        /// <summary>
        /// Downloads the installer of the new version and starts it; the program closes so that
        /// the installer can replace it.
        /// </summary>
        public void DoUpdate(SoftwareVersionDescription newVersionInfo)
        {
            var download = new DownloadProgressForm { Owner = this, ServerPath = newVersionInfo.DownloadUrl };
            if (download.ShowDialog() == true)
            {
                Process.Start(download.DownloadPath);
                Application.Current.Shutdown();
            }
        }
    }
}
