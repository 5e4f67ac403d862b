/*
 * Shows the installed version next to the update details in VersionInfo and closes itself as soon
 * as it loses focus. _closing, set in OnClosing, keeps Window_Deactivated from calling Close on a
 * window that is already closing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Alnotor.Common;
using Alnotor.Infrastructure.CheckUpdate;

namespace Alnotor.RFID.KIZ.WPF
{
    public partial class ShowDescriptionWindow : Window, INotifyPropertyChanged
    {
        private SoftwareVersionDescription _versionInfo;
        private bool _closing;

        public ShowDescriptionWindow()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        public SoftwareVersionDescription VersionInfo
        {
            get { return _versionInfo; }
            set
            {
                // Raises PropertyChanged only when a different reference is assigned.
                if(_versionInfo == value)
                    return;

                _versionInfo = value;
                OnPropertyChanged("VersionInfo");
            }
        }

        public string CurrentVersion
        {
            get
            {
                // Read afresh on each binding; any failure to read the assembly file version shows
                // a fixed text instead.
                try
                {
                    return AssemblyFileInfo.GetFileVersion(GetType().Assembly, false);
                } catch
                {
                    return "неопределено";
                }
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Set before the base call so a deactivation raised from here on does not call Close
            // again.
            _closing = true;
            base.OnClosing(e);
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            if(!_closing)
                Close();
        }

        #region INotifyPropertyChanged Support
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }
}
