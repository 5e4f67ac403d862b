/*
 * The WPF application: it creates KIZApp, chooses the profile (-profile NAME or the SelectProfile
 * dialog), runs the application migrations around the loading of the container and the database,
 * then shows the main window. A small splash window is shown while loading.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Alnotor.RFID.KIZ.WPF.AppMigrations;
using Alnotor.RFID.KIZ.WPF.CommandLineParams;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.ViewModel;

namespace Alnotor.RFID.KIZ.WPF
{
    public partial class App : Application
    {
        /// <summary>
        /// Идентификатор рабочего места: "KIZ-" и MD5 имени компьютера.
        /// </summary>
        public static readonly string DEVICE_ID = "KIZ-" + GetMachineHash();

        private static Window _splash;

        private static string GetMachineHash()
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName.ToUpperInvariant()));
                return BitConverter.ToString(hash).Replace("-", "");
            }
        }

        /// <summary>
        /// Closes the splash window if it is shown; fast closes it at once, otherwise it goes when
        /// the dispatcher is free.
        /// </summary>
        public static void CloseSplash(bool fast)
        {
            var splash = _splash;
            if (splash == null)
                return;
            _splash = null;
            if (fast || splash.Dispatcher.CheckAccess())
                splash.Dispatcher.Invoke(new Action(splash.Close));
            else
                splash.Dispatcher.BeginInvoke(new Action(splash.Close));
        }

        private static void ShowSplash()
        {
            _splash = new Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ShowInTaskbar = false,
                Content = new TextBlock { Text = "RFID.KIZ: загрузка...", FontSize = 20, Margin = new Thickness(40) }
            };
            _splash.Show();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var kizApp = new KIZApp();

            var parameters = new CommandLineParametrs(e);
            if (parameters.IsProfile && !string.IsNullOrEmpty(parameters.ProfileName))
            {
                kizApp.Profile = parameters.ProfileName;
            }
            else if (!new SelectProfile().ShowDialogView())
            {
                Shutdown();
                return;
            }

            ShowSplash();
            // A profile with neither a migration history nor a database is new: there is no old
            // data for the migrations to change.
            kizApp.FirstTimeRunning = !File.Exists(new AppMigrationHistory().Path) && !File.Exists(kizApp.DatabaseFile);

            AppMigrator.DoBeforeLoading();
            KIZApp.OnStartup();
            ViewModelLocator.OnStartup();
            AppMigrator.DoAfterLoading();

            var mainWindow = new MainWindow();
            MainWindow = mainWindow;
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            CloseSplash(true);
            mainWindow.Show();
            ViewModelLocator.Instance.RunStartuAfterMainWindowLoaded();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (ViewModelLocator.IoCLoaded)
                ViewModelLocator.Cleanup();
            base.OnExit(e);
        }
    }
}
