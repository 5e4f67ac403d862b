/*
 * Backs the settings view by reading and writing the shared KIZSettings singleton. It wires six
 * relay commands: saving, searching for an RFID reader, resetting grid layouts, choosing print
 * options, picking a certificate and reloading the list of application instances. Commands that
 * change settings raise PropertyChanged for "Settings" so bindings read it again. The AdminMode
 * setter checks a stored password with the verification service and may show a password dialog.
 * Toggling the template-use flag warns that a restart is needed.
 */
using Alnotor.Collections;
using Alnotor.Core;
using Alnotor.Core.Services;
using Alnotor.Infrastructure;
using Alnotor.Reporting;
using Alnotor.RFID.KIZ.IO.Helpers;
using Alnotor.RFID.KIZ.WPF.DataModels;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Alnotor.RFID.KIZ.WPF.ViewModel
{
    public class SettingsViewModel : System.Waf.Applications.ViewModel<ISettings>
    {
        ICommand _saveCommand;
        ICommand _searchCommand;
        ICommand _clearGridViewCommand;
        ICommand _editPrintSettingsCommand;
        ICommand _reloadMobileSmartsInstanceCommand;
        ICommand _setNewCertificatMarkirovkaCommand;

        /// <summary>
        /// Each command property has a private setter that notifies only when the instance changes;
        /// in practice each is assigned once in the constructor.
        /// </summary>
        public ICommand SaveCommand
        {
            get { return _saveCommand; }
            private set
            {
                if (_saveCommand == value) return;
                _saveCommand = value;
                RaisePropertyChanged("SaveCommand");
            }
        }
        public ICommand SearchCommand
        {
            get { return _searchCommand; }
            private set
            {
                if (_searchCommand == value) return;
                _searchCommand = value;
                RaisePropertyChanged("SearchCommand");
            }
        }
        public ICommand ClearGridViewCommand
        {
            get { return _clearGridViewCommand; }
            private set
            {
                if (_clearGridViewCommand == value) return;
                _clearGridViewCommand = value;
                RaisePropertyChanged("ClearGridViewCommand");
            }
        }
        public ICommand EditPrintSettingsCommand
        {
            get { return _editPrintSettingsCommand; }
            private set
            {
                if (_editPrintSettingsCommand == value) return;
                _editPrintSettingsCommand = value;
                RaisePropertyChanged("EditPrintSettingsCommand");
            }
        }
        public ICommand ReloadMobileSmartsInstanceCommand
        {
            get { return _reloadMobileSmartsInstanceCommand; }
            private set
            {
                if (_reloadMobileSmartsInstanceCommand == value) return;
                _reloadMobileSmartsInstanceCommand = value;
                RaisePropertyChanged("ReloadMobileSmartsInstanceCommand");
            }
        }
        public ICommand SetNewCertificatMarkirovkaCommand
        {
            get { return _setNewCertificatMarkirovkaCommand; }
            private set
            {
                if (_setNewCertificatMarkirovkaCommand == value) return;
                _setNewCertificatMarkirovkaCommand = value;
                RaisePropertyChanged("SetNewCertificatMarkirovkaCommand");
            }
        }

        ObservableCollection<string> _mobileSmartInstancesList;

        /// <summary>
        /// Created in the constructor and reused by every reload of the instance list.
        /// </summary>
        AppsManager _managerMS_Apps;
        AppInstanceCollection _instanceCollection;
        protected IVerificationService _verifyService;
        protected INotificationService _notifyService;
        IDatabase _database;
        IUpdateSettingsService _updateSettingsService;
        /// <summary>
        /// ShowHided as last saved; the filtered lists are told when a save changes it.
        /// </summary>
        bool _savedShowHided;
        
        /// <summary>
        /// The ModelDeclarationList getter refills this same instance on every read instead of
        /// replacing it.
        /// </summary>
        public ObservableCollection<String> _modelDeclarationList;

        System.Waf.Applications.Services.IMessageService _messageService;


        public SettingsViewModel(ISettings view, IDatabase database, IVerificationService verifyService, INotificationService notifyService,
                                       System.Waf.Applications.Services.IMessageService messageService, IUpdateSettingsService updateSettingsService) : base(view)
        {
            // Settings are saved first, and then ShowHided is compared with its last saved value.
            // For example, with ShowHided false at load, ticking it and saving calls Update once;
            // saving again without a change does not call it.
            SaveCommand = new RelayCommand(() =>
            {
                Settings.Save();
                if (_savedShowHided != Settings.ShowHided)
                {
                    _savedShowHided = Settings.ShowHided;
                    _updateSettingsService.Update(new[] { "ShowHided" });
                }
            });

            SearchCommand = new RelayCommand(Search);

            ClearGridViewCommand = new RelayCommand(ClearGridView);

            EditPrintSettingsCommand = new RelayCommand(EditPrintSettings);

            // The commands are assigned before the service fields, which is fine because the
            // delegates read those fields only when they run.
            SetNewCertificatMarkirovkaCommand = new RelayCommand(SetNewCertificatMarkirovka);
            ReloadMobileSmartsInstanceCommand = new RelayCommand(ReloadMobileSmartsInstance);
            _verifyService = verifyService;
            _notifyService = notifyService;
            _database = database;
            _updateSettingsService = updateSettingsService;
            // This must happen in the constructor so that the first save has a baseline to compare
            // against.
            _savedShowHided = Settings.ShowHided;
            
            _managerMS_Apps = new AppsManager();
            // The list must exist before the reload on the next line, because
            // ReloadMobileSmartsInstance clears it first.
            MobileSmartsInstanceList = new ObservableCollection<string>();
            ReloadMobileSmartsInstance();

            
            _modelDeclarationList = new ObservableCollection<string>();

            _messageService = messageService;
        }

        /// <summary>
        /// Always returns the process-wide singleton, so changes made here are visible to every
        /// other user of KIZSettings.
        /// </summary>
        public KIZSettings Settings { get { return KIZSettings.Instance; } }

        public ObservableCollection<String> MobileSmartsInstanceList
        {
            get
            {
                return _mobileSmartInstancesList;
            }
            private set
            {
                if (_mobileSmartInstancesList == value) return;
                _mobileSmartInstancesList = value;
                RaisePropertyChanged("MobileSmartsInstanceList");
            }
        }

        public ObservableCollection<String> ModelDeclarationList
        {
            get
            {
                // Every read rebuilds the list: a "not specified" placeholder first, then
                // declaration names sorted with the default string comparer. For example, database
                // names "B" and "A" give the placeholder, then "A", then "B". Bound controls see
                // these changes through the collection's own notifications because the instance is
                // the same.
                _modelDeclarationList.Clear();
                _modelDeclarationList.Add("Не указано");
                List<string> list = new List<string>();

                foreach (var e in _database.Declarations)
                {
                    list.Add(e.Name);
                }

                list.Sort();

                foreach (var l in list)
                {
                    _modelDeclarationList.Add(l);
                }

                return _modelDeclarationList;
            }
        }

        void Search()
        {
            // The search dialog's view model is resolved anew for each search and is owned by
            // ViewCore. A null result leaves the settings untouched. The chosen reader is not
            // saved here; it is saved only when SaveCommand runs.
            var readerFinder = ViewModelLocator.Instance.GetInstance<Dialogs.ReaderSearchingViewModel>();
            var readerData = readerFinder.Search(ViewCore);
            if (readerData != null)
            {
                Settings.RfidReaderUrl = readerData.Url;
                Settings.RfidReaderDescription = readerData.Description;
                // The licence service is refreshed once the reader URL and description are set.
                ViewModelLocator.Instance.GetInstance<ILicenseService>().Refresh();
                // KIZSettings does not notify, so the view is told the settings changed.
                RaisePropertyChanged("Settings");
            }
        }

        void ClearGridView()
        {
            // Empty strings reset the three stored grid layouts, and the change is saved at once,
            // unlike a reader search.
            Settings.ModelsBookGridView = "";
            Settings.WarehouseGridView = "";
            Settings.KizListGridView = "";
            Settings.Save();
        }

        void EditPrintSettings()
        {
            // A null result means no print arguments were produced and nothing changes. Otherwise
            // all four print values are stored and saved together.
            var args = FlowDocumentPrintedReport.CreatePrintArgs();
            if (args != null)
            {
                Settings.PrintServerName = args.ServerName;
                Settings.PrinterName = args.PrinterName;
                Settings.PrintTicketXml = args.PrintTicketXml;
                Settings.PrintSettings = args.Name;
                Settings.Save();
                RaisePropertyChanged("Settings");
            }
        }

        void SetNewCertificatMarkirovka()
        {
            string selectedCertificate = string.Empty;

            try
            {
                // Any exception from the helper is treated as "no certificate chosen" and reported
                // as a warning notification.
                CertificateHelper.GetCerteficate(ref selectedCertificate);
            }
            catch
            {
                _notifyService.AddNotify("Выбор сертификата", "Сертификат не выбран", NotifyLevel.Warning);
            }
            // A chosen thumbprint is saved by KIZApp on the CertificateSelected event.
            RaisePropertyChanged("Settings");
        }

        public void ReloadMobileSmartsInstance()
        {
            // The list is cleared and then refilled in place, so bindings keep the same
            // collection. The fetched instances are kept in _instanceCollection.
            MobileSmartsInstanceList.Clear();
            _instanceCollection = _managerMS_Apps.GetAppInstances(true);
            foreach (AppInstance currectInatance in _instanceCollection)
            {
                MobileSmartsInstanceList.Add(currectInatance.ConnectionString);
            }
        }

        public Boolean AdminMode
        {
            get
            {
                return Settings.AdminMode;
            }
            set
            {
                // Skipping equal values avoids checking the password again and showing the dialog
                // again when the binding writes back the current value.
                if (AdminMode == value) return;
                if (value == true)
                {
                    // A stored password that still verifies for the current GLN turns admin mode
                    // on without any dialog.
                    if (_verifyService.Verify(Settings.GLN, Settings.AdminModePassword) == true)
                    {
                        Settings.AdminMode = true;
                    }
                    else
                    {
                        AdminVerificationViewModel vm = null;
                        if (Settings.AdminMode == true && (DateTime.Now < _verifyService.TimeStamp))
                        {
                            var vmCurrent = ViewModelLocator.Instance.AdminModeForAdminViewModel;
                            vmCurrent.TimeStamp = _verifyService.TimeStamp;
                            vm = vmCurrent;
                        }
                        // Falls back to the regular admin dialog when the admin-specific one was
                        // not chosen.
                        if (vm == null) vm = ViewModelLocator.Instance.AdminModeViewModel;
                        SetAdminMode(vm);
                    }
                }
                else
                {
                    Settings.AdminMode = false;
                }
                // This is raised even when verification fails, so a two-way bound check box goes
                // back to the stored Settings.AdminMode.
                RaisePropertyChanged("AdminMode");
            }
        }

        /// <summary>
        /// DialogResult is nullable. If it is true, the entered password is stored before it is
        /// checked, whatever the outcome. If it is false, admin mode is turned off. If it is null,
        /// nothing changes. A null view model does nothing.
        /// </summary>
        public void SetAdminMode(AdminVerificationViewModel vm)
        {
            if (vm != null)
            {
                var dr = vm.ShowDialog(this.View);
                if (dr == true)
                {
                    Settings.AdminModePassword = vm.Password;
                    if (_verifyService.Verify(Settings.GLN, vm.Password) == true)
                    {
                        Settings.AdminMode = true;
                    }
                    else
                    {
                        _notifyService.AddNotify("Режим администратора", "Не верный пароль", NotifyLevel.Warning);
                    }
                }
                else if (dr == false)
                {
                    Settings.AdminMode = false;
                }
            }
        }
        public Boolean Gs1Template_f08_0201_Use
        {
            get
            {
                return Settings.Gs1Template_f08_0201_Use;
            }
            set
            {
                if (Gs1Template_f08_0201_Use == value) return;
                // The old value is compared with the stored value after assignment, so the restart
                // warning appears only when the stored setting actually differs.
                bool oldValue = Settings.Gs1Template_f08_0201_Use;
                Settings.Gs1Template_f08_0201_Use = value;
                if (oldValue != Settings.Gs1Template_f08_0201_Use)
                {
                    System.Waf.Applications.Services.MessageServiceExtensions.ShowWarning(_messageService, "Был изменен выбор шаблона обмена с ГС1. Для вступления настроек в силу требуется перезапуск программы.");
                }
                RaisePropertyChanged("Gs1Template_f08_0201_Use");
            }
        }
        public bool Gs1Template_f08_0201_OnlyReferences
        {
            get
            {
                return Settings.Gs1Template_f08_0201_OnlyReferences;
            }
            set
            {
                // Unlike the template-use flag above, changing this flag shows no restart warning;
                // it is simply stored and notified.
                if (Gs1Template_f08_0201_OnlyReferences == value) return;
                Settings.Gs1Template_f08_0201_OnlyReferences = value;
                RaisePropertyChanged("Gs1Template_f08_0201_OnlyReferences");
            }
        }
    }
}
