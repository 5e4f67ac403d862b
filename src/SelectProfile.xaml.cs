/*
 * Lets the user choose a working profile, where each profile is a subfolder of the application
 * data folder that holds a settings file. Visible profiles are the keys listed in AppInstances.
 * ShowDialogView builds the list, shows the window modally and, on success, makes the chosen key
 * the current Profile. UpdateList rebuilds the list from disk each time, drops stale keys and,
 * when ShowDeleted is on, adds folders that are no longer listed.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Waf.Applications.Services;
using Alnotor.Core;
using Alnotor.RFID.KIZ.WPF.ViewModel;
using Ninject;

namespace Alnotor.RFID.KIZ.WPF
{
    /// <summary>
    /// Логика взаимодействия для SelectProfile.xaml
    /// </summary>
    public partial class SelectProfile : Window
    {
        /// <summary>
        /// Wraps one profile for the list; Key is the folder name that the selection binds to.
        /// </summary>
        public class ProfileDecorator
        {
            public string Key { get; set; }

            /// <summary>
            /// Shows the GLN when the settings carry one, otherwise the folder name.
            /// </summary>
            public string KeyString
            {
                get
                {
                    if (Settings != null && !string.IsNullOrEmpty(Settings.GLN))
                        return Settings.GLN;
                    else
                        return Key;
                }
            }

            public KIZSettings Settings { get; set; }
            public bool IsDeleted { get; set; }
        }

        /// <summary>
        /// Every profile folder whose settings file exists, keyed by folder name, whether it is
        /// listed or hidden.
        /// </summary>
        private Dictionary<string, KIZSettings> _listSettings;
        private bool _showDeleted;


        public SelectProfile()
        {
            InitializeComponent();
        }

        public bool ShowDeleted
        {
            get { return _showDeleted; }
            // Each change rebuilds the list, so ListSettings must already exist before the first
            // assignment.
            set
            {
                _showDeleted = value;
                UpdateList();
                cbSelect.Items.Refresh();
            }
        }

        public Dictionary<string, ProfileDecorator> ListSettings { get; set; }
        public string SelectedValue { get; set; }

        public bool ShowDialogView()
        {
            // Created before ShowDeleted is set, because its setter clears this dictionary;
            // Profile stays empty while the dialog is open.
            ListSettings = new Dictionary<string, ProfileDecorator>();
            KIZApp.Instance.Profile = "";
            ShowDeleted = false;
            cbSelect.SelectedIndex = 0;
            this.DataContext = this;

            // Returns true only when a button set DialogResult to true; closing the window any
            // other way leaves Profile empty.
            var result = this.ShowDialog();
            if (result == true)
            {
                KIZApp.Instance.Profile = SelectedValue;
                return true;
            }

            return false;
        }

        private void GetFolderList()
        {
            Dictionary<string, KIZSettings> items = new Dictionary<string, KIZSettings>();
            var dirInfo = new DirectoryInfo(KIZApp.Instance.AppDataFolder);
            foreach(var subdir in dirInfo.GetDirectories())
            {
                var profile = new KIZSettings();
                profile.AutoReload = false;
                // Profile is switched to each folder name before the settings file is checked and
                // loaded, and reset to empty after the loop.
                KIZApp.Instance.Profile = subdir.Name;
                if(File.Exists(profile.Path))
                {
                    profile.Init();
                    items.Add(subdir.Name, profile);
                }
            }

            KIZApp.Instance.Profile = "";
            _listSettings = items;
        }

        private void UpdateList()
        {
            ListSettings.Clear();
            GetFolderList();
            // Loops over a copy so stale keys can be removed from Instances mid-loop; for folders
            // A and B with settings and Instances [A, X], A is listed, X is removed and saved, and
            // B appears as deleted only when ShowDeleted is on.
            foreach(var item in AppInstances.Instance.Instances.Where(x => !string.IsNullOrEmpty(x)).ToArray())
            {
                if(_listSettings.ContainsKey(item))
                    ListSettings.Add(item, new ProfileDecorator(){Settings = _listSettings[item], IsDeleted = false, Key = item});
                else
                {
                    AppInstances.Instance.Instances.Remove(item); // удаляем неверные key
                    AppInstances.Instance.Save();
                }
            }

            if(ShowDeleted)
            {
                foreach(var item in _listSettings)
                {
                    if(AppInstances.Instance.Instances.FirstOrDefault(x => x == item.Key) == null)
                        ListSettings.Add(item.Key, new ProfileDecorator(){Settings = item.Value, IsDeleted = true, Key = item.Key});
                }
            }
        }

        /// <summary>
        /// Also run by a double click; adding the key back to Instances restores a hidden profile
        /// before the dialog closes, and nothing happens without a selection.
        /// </summary>
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            if(!string.IsNullOrEmpty(SelectedValue))
            {
                if(AppInstances.Instance.Instances.FirstOrDefault(x => x == SelectedValue) == null)
                {
                    AppInstances.Instance.Instances.Add(SelectedValue);
                    AppInstances.Instance.Save();
                }

                DialogResult = true;
            }
        }

        private void ButtonBase1_OnClick(object sender, RoutedEventArgs e)
        {
            var kizs = new KIZSettings();
            var wiz = ViewModelLocator.Instance.Get<SettingsWizardViewModel>();
            if(wiz.ShowDialog(null, kizs, true))
            {
                // A wizard that leaves GLN empty yields the key "Default"; an existing key is
                // reused without a rebuild.
                var gln = string.IsNullOrEmpty(kizs.GLN) ? "Default" : kizs.GLN;
                if(AppInstances.Instance.Instances.FirstOrDefault(x => x == gln) == null)
                {
                    AppInstances.Instance.Instances.Add(gln);
                    AppInstances.Instance.Save();
                    UpdateList();
                }

                SelectedValue = gln;
                cbSelect.Items.Refresh();
            }
        }

        private void ButtonBase2_OnClick(object sender, RoutedEventArgs e)
        {
            if(SelectedValue == null)
                return;

            // A hidden profile loses its whole folder after confirmation, and a failed delete is
            // reported; a listed profile, or a hidden one when the question is declined, takes the
            // else branch, which drops the key and turns ShowDeleted off.
            if(AppInstances.Instance.Instances.FirstOrDefault(x => x == SelectedValue) == null
               && ViewModelLocator.Instance.Get<IMessageService>().ShowYesNoQuestion("Будут удалены все данные этого профиля, вы уверены?"))
            {
                try
                {
                    Directory.Delete(System.IO.Path.Combine(KIZApp.Instance.AppDataFolder, SelectedValue), true);
                } catch (System.Exception ex)
                {
                    ViewModelLocator.Instance.Get<IMessageService>().ShowError("Не удалось удалить данные профиля: " + ex.Message);
                }
            }
            else
            {
                AppInstances.Instance.Instances.Remove(SelectedValue);
                AppInstances.Instance.Save();
                ShowDeleted = false;
                cbx.IsChecked = false;
            }

            UpdateList();
            cbSelect.Items.Refresh();
            cbSelect.SelectedIndex = 0;
        }
    }
}
