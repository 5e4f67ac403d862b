using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;

namespace Alnotor.RFID.KIZ.WPF.ViewModel
{
    /// <summary>
    /// Мастер первичных настроек профиля: GLN, GLN для Маркировки, пароль GS1, НДС, папка
    /// экспорта. Поля правятся прямо в переданном объекте настроек; пароль живет в PasswordBox
    /// окна и переносится в настройки при подтверждении.
    /// </summary>
    public class SettingsWizardViewModel : DialogViewModel<ISettingsWizard>
    {
        private KIZSettings _settings;
        private bool _isNewProfile;
        private bool _result;

        public SettingsWizardViewModel(ISettingsWizard view)
            : base(view)
        {
        }

        /// <summary>
        /// Настройки, которые правит мастер.
        /// </summary>
        public KIZSettings Settings
        {
            get { return _settings; }
            private set
            {
                if (ReferenceEquals(_settings, value)) return;
                _settings = value;
                RaisePropertyChanged("Settings");
            }
        }

        /// <summary>
        /// Мастер создает новый профиль.
        /// </summary>
        public bool IsNewProfile
        {
            get { return _isNewProfile; }
            private set
            {
                if (_isNewProfile == value) return;
                _isNewProfile = value;
                RaisePropertyChanged("IsNewProfile");
            }
        }

        /// <summary>
        /// Blocks until the window closes; true when the user confirmed and the settings were
        /// saved. A new profile is saved into the folder named by its GLN ("Default" when the GLN
        /// is empty), the key SelectProfile then adds to the profile list; otherwise the settings
        /// go to the file of the current profile.
        /// </summary>
        public bool ShowDialog(object owner, KIZSettings settings, bool isNewProfile)
        {
            _result = false;
            Settings = settings;
            IsNewProfile = isNewProfile;
            ViewCore.Password = settings.GS1Password;

            ShowAsDialogWindow(owner, ApplyAction);
            return _result;
        }

        private void ApplyAction()
        {
            Settings.GS1Password = ViewCore.Password;

            // KIZSettings.Path follows KIZApp.Profile, so the profile is switched for the save of
            // a new profile and then put back, as SelectProfile does when it reads the folders.
            var previousProfile = KIZApp.Instance.Profile;
            if (IsNewProfile)
            {
                KIZApp.Instance.Profile = string.IsNullOrEmpty(Settings.GLN) ? "Default" : Settings.GLN;
            }
            try
            {
                Settings.Save();
            }
            finally
            {
                KIZApp.Instance.Profile = previousProfile;
            }

            _result = true;
        }
    }
}
