using System;
using System.Collections.ObjectModel;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Waf.Foundation;
using Alnotor.Infrastructure.CheckUpdate;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using GalaSoft.MvvmLight.Command;

namespace Alnotor.RFID.KIZ.WPF.ViewModel
{
    /// <summary>
    /// Model of the main window: its title, the notices, the screen shown as main content (for
    /// the print button) and the new version found by the update check. The window itself is
    /// reached through IShellView only when it is needed, because the model is made while the
    /// window is being built.
    /// </summary>
    public class ShellViewViewModel : Model
    {
        private readonly INotificationService _notificationService;
        private SoftwareVersionDescription _newVersion;

        public ShellViewViewModel(INotificationService notificationService)
        {
            _notificationService = notificationService;
            PrintCommand = new RelayCommand(Print, CanPrint);
            ShowDescriptionCommand = new RelayCommand(() => ShellView.ShowDescription(NewVersion), () => NewVersion != null);
            UpdateCommand = new RelayCommand(() => ShellView.DoUpdate(NewVersion), () => NewVersion != null);
            CheckUpdateCommand = new RelayCommand(() => CheckUpdate(true));
        }

        private IShellView ShellView => ViewModelLocator.Instance.GetInstance<IShellView>();

        public string Title => $"{KIZApp.Instance.AppName} {KIZApp.Instance.CurrentVersion} - {KIZApp.Instance.Profile}";

        public ObservableCollection<NotifyBase> Notifies => _notificationService.Notifies;

        /// <summary>
        /// The view shown as main content; the print button prints it.
        /// </summary>
        public object CurrentView { get; set; }

        public SoftwareVersionDescription NewVersion
        {
            get { return _newVersion; }
            private set
            {
                _newVersion = value;
                RaisePropertyChanged();
            }
        }

        public ICommand PrintCommand { get; }
        public ICommand ShowDescriptionCommand { get; }
        public ICommand UpdateCommand { get; }
        public ICommand CheckUpdateCommand { get; }

        private bool CanPrint()
        {
            var element = CurrentView as System.Windows.FrameworkElement;
            return element?.DataContext is IPrintableViewModel || CurrentView is IPrintableView;
        }

        private void Print()
        {
            // The view model's printing is preferred, as in the screens with a left menu.
            var element = CurrentView as System.Windows.FrameworkElement;
            if (element?.DataContext is IPrintableViewModel)
                (element.DataContext as IPrintableViewModel).Print();
            else
                (CurrentView as IPrintableView)?.Print();
        }

        /// <summary>
        /// Asks the update address for the newest version in the background; a newer one is shown
        /// in the window. With report set the result is told also when there is nothing new.
        /// </summary>
        public void CheckUpdate(bool report)
        {
            var url = KIZSettings.Instance.UpdateServiceUrl;
            if (string.IsNullOrEmpty(url))
                return;
            var current = KIZApp.Instance.CurrentVersion;
            Task.Run(() => SoftwareVersionDescription.Load(url)).ContinueWith(t =>
            {
                // The server answers "not found" when it has no version: there is nothing new.
                var response = (t.Exception?.InnerException as WebException)?.Response as HttpWebResponse;
                if (t.IsFaulted && response?.StatusCode != HttpStatusCode.NotFound)
                {
                    Log.Write("Проверка обновлений", t.Exception);
                    if (report)
                        _notificationService.AddNotify("Проверка обновлений", "Сервер обновлений недоступен.", NotifyLevel.Warning);
                    return;
                }
                if (!t.IsFaulted && t.Result != null && t.Result.IsNewerThan(current))
                {
                    NewVersion = t.Result;
                    _notificationService.AddNotify("Доступна новая версия", t.Result.ToString(), NotifyLevel.Info, TimeSpan.FromMinutes(1));
                }
                else if (report)
                {
                    _notificationService.AddNotify("Проверка обновлений", "Установлена последняя версия.", NotifyLevel.OK);
                }
                CommandManager.InvalidateRequerySuggested();
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
