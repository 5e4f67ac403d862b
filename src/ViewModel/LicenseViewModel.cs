/*
 * Shows licence state in a licensing view. Nearly every property reads straight through to the
 * injected ILicenseService, so nothing is cached here. Three commands call the service to activate
 * a code, restore a licence or install a licence file. After each command, UpdateView raises
 * change notifications so bindings read the service again. The support-date properties build
 * display text and warning flags from CurrentLicense.SupportUntilDate.
 */
using System;
using System.Windows.Input;
using Alnotor.Licensing;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View;
using GalaSoft.MvvmLight.Command;

namespace Alnotor.RFID.KIZ.WPF.ViewModel
{
    /// <summary>
    /// The view model is typed on the ILicense view and gets the view through the base constructor.
    /// </summary>
    public class LicenseViewModel : System.Waf.Applications.ViewModel<ILicense>
    {
        /// <summary>
        /// This is the single source for all licence values; it is set once in the constructor.
        /// </summary>
        private readonly ILicenseService _licenseService;
        private string _activationCode = "";

        #region Commands

        private ICommand _activateCodeCommand;
        private ICommand _installFileCommand;
        private ICommand _restoreLicenseCommand;

        public ICommand ActivateCodeCommand
        {
            get
            {
                // The command is built on first access and then cached, so every binding gets the
                // same instance. The code box is cleared only when Activate reports success, so a
                // rejected code stays for correction. The view is refreshed either way so that
                // LastError shows the outcome.
                return _activateCodeCommand ?? (_activateCodeCommand = new RelayCommand(() =>
                {
                    if (_licenseService.Activate(ActivationCode))
                    {
                        ActivationCode = "";
                    }
                    UpdateView();
                }));
            }
        }
        public ICommand RestoreLicenseCommand
        {
            get
            {
                // Same lazy pattern as above; the refresh after RestoreLicense lets the status
                // flags and LastError reflect the restored licence.
                return _restoreLicenseCommand ?? (_restoreLicenseCommand = new RelayCommand(() =>
                {
                    _licenseService.RestoreLicense();
                    UpdateView();
                }));
            }
        }
        public ICommand InstallFileCommand
        {
            get
            {
                // Same lazy pattern again; the refresh after InstallFile lets the status flags and
                // LastError reflect the installed file.
                return _installFileCommand ?? (_installFileCommand = new RelayCommand(() =>
                {
                    _licenseService.InstallFile();
                    UpdateView();
                }));
            }
        }

        #endregion


        /// <summary>
        /// The service must be supplied here, because every property and command dereferences it
        /// without a null check.
        /// </summary>
        public LicenseViewModel(ILicense view, ILicenseService licenseService) : base(view)
        {
            _licenseService = licenseService;
        }

        public LicensingInfo CurrentLicense { get { return _licenseService.CurrentLicense; } }

        public bool IsLicensed { get { return _licenseService.IsLicensed; } }

        public string LastError { get { return _licenseService.LastError; } }

        public bool IsDemo { get { return _licenseService.IsDemo; } }

        public bool IsSomethingDemo { get { return _licenseService.IsSomethingDemo; } }

        public string FullId { get { return _licenseService.FullId; } }

        public bool IsFullLicensed { get { return _licenseService.IsFullLicensed; } }

        public string DeviceId { get { return _licenseService.DeviceId; } }


        public string SupportDate
        {
            // Returns a fixed text when there is no licence or it carries no support date.
            // Otherwise it returns the date in the current culture's short format.
            get
            {
                if (CurrentLicense == null || CurrentLicense.SupportUntilDate.HasValue == false)
                    return "не поддерживается";
                else
                    return _licenseService.CurrentLicense.SupportUntilDate.Value.ToShortDateString();
            }
        }

        public bool NoSupport
        {
            // A missing licence or missing support date counts as no support. Otherwise the stored
            // date is compared with the current time. For example, a support date of today at
            // midnight is already earlier than Now during the day, so it returns true.
            get
            {
                if (CurrentLicense == null || CurrentLicense.SupportUntilDate.HasValue == false)
                    return true;
                if (_licenseService.CurrentLicense.SupportUntilDate.Value < DateTime.Now)
                    return true;
                else
                    return false;
            }
        }

        public bool NeedWarningSupportDate
        {
            // Unlike NoSupport, a missing date gives false, so no warning appears. A date 20 days
            // ahead is within Now plus one month and gives true; one 40 days ahead gives false. An
            // already expired date also gives true.
            get
            {
                if (CurrentLicense == null || CurrentLicense.SupportUntilDate.HasValue == false)
                    return false;
                if (_licenseService.CurrentLicense.SupportUntilDate.Value <= DateTime.Now.AddMonths(1))
                    return true;
                else
                    return false;
            }
        }

        public string SupportDateUriPath
        {
            // The choice between the two fixed addresses depends only on whether a reader is set
            // in the licence service.
            get
            {
                if (IsReaderSetted)
                    return "http://www.vendor-licenses.example/software/licenses/SSY1-MEX-KIZ-RFID";
                else
                    return "http://www.vendor-licenses.example/software/licenses/SSY1-MEX-KIZ-A";
            }
        }


        public string ActivationCode
        {
            get { return _activationCode; }
            // The ordinal comparison skips notifications when the text is unchanged. The
            // notification for ActivateCodeCommand makes bindings to the command read it again
            // after each edit.
            set
            {
                if (String.Equals(_activationCode, value, StringComparison.Ordinal)) return;
                _activationCode = value;
                RaisePropertyChanged("ActivateCodeCommand");
                RaisePropertyChanged("ActivationCode");
            }
        }


        /// <summary>
        /// Raises notifications for the status flags, CurrentLicense and LastError. Each command
        /// calls it after its service call, and outside code may call it too because it is public.
        /// </summary>
        public void UpdateView()
        {
            RaisePropertyChanged("IsLicensed");
            RaisePropertyChanged("IsDemo");
            RaisePropertyChanged("IsRfidDeviceLicensed");
            RaisePropertyChanged("IsRfidDeviceDemo");
            RaisePropertyChanged("IsSomethingDemo");
            RaisePropertyChanged("CurrentLicense");
            RaisePropertyChanged("LastError");
        }


        #region Поддержка лицензий для ридеров

        /// <summary>
        /// These reader-related values also read straight through to the service; UpdateView
        /// notifies only the two flag properties among them.
        /// </summary>
        public string RfidDeviceId { get { return _licenseService.RfidDeviceId; } }

        public bool IsReaderSetted { get { return _licenseService.IsReaderSetted; } }

        public bool IsRfidDeviceLicensed { get { return _licenseService.IsRfidDeviceLicensed; } }

        public bool IsRfidDeviceDemo { get { return _licenseService.IsRfidDeviceDemo; } }

        #endregion
    }
}
