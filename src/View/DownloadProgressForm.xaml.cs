/*
 * Downloads an installer to the temp folder while showing progress, starting as soon as the window
 * loads. Progress and completion events are passed through the dispatcher to move the bar and to
 * close the window. OnClosing detaches and disposes the client and sets DialogResult, so
 * ShowDialog returns true only when the download finished without error.
 */
using Alnotor.RFID.KIZ.WPF.Helpers;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Security;

namespace Alnotor.RFID.KIZ.WPF.View
{
    public partial class DownloadProgressForm : Window
    {
        public enum DownloadFileType { MobileSmartsPlatform }
        public DownloadProgressForm()
        {
            InitializeComponent();
            Loaded += DownloadProgressForm_Loaded;
        }

        void DownloadProgressForm_Loaded(object sender, RoutedEventArgs e)
        {
            // DownloadPath holds the destination as soon as the download starts, so the file there
            // is complete only when the dialog result is true.
            DownloadPath = StartDownload();
        }

        public string DownloadPath { get; set; }

        private void Undo_Click(object sender, RoutedEventArgs e)
        {
            // Nulling the client here makes OnClosing skip its cleanup, and complited stays false,
            // so the dialog result is false.
            _wc.CancelAsync();
            _wc = null;
            Close();
        }

        private bool complited;
        protected override void OnClosing(CancelEventArgs e)
        {
            if (_wc != null)
            {
                _wc.DownloadFileCompleted -= wc_DownloadFileCompleted;
                _wc.DownloadProgressChanged -= wc_DownloadProgressChanged;
                _wc.CancelAsync();
                _wc.Dispose();
                _wc = null;
            }
            DialogResult = complited;
            base.OnClosing(e);
        }

        public string ServerPath { get; set; }

        protected virtual string StartDownload()
        {
            var destFile = Path.Combine(Path.GetTempPath(), "KIZ.Desktop.msi");

            // An empty ServerPath falls back to a fixed download address.
            if (String.IsNullOrEmpty(ServerPath))
                ServerPath = "https://downloads.example/downloads/KIZ.Desktop.msi";

            _downloadFile(ServerPath, destFile, DownloadFileType.MobileSmartsPlatform);
            
            return destFile;
        }

        private WebClient _wc = new WebClient();

        protected virtual void _downloadFile(string url, string destFile, DownloadFileType fileType)
        {
            // Handlers are attached before the asynchronous download starts, and the user state
            // passed with it lets the handlers below pick out their own events.
            _wc.Headers.Add("UpdateFromApp", "true");
            _wc.DownloadFileCompleted += wc_DownloadFileCompleted;
            _wc.DownloadProgressChanged += wc_DownloadProgressChanged;
            _wc.DownloadFileAsync(new Uri(url), destFile, DownloadFileType.MobileSmartsPlatform);
        }



        private void wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if ((DownloadFileType)e.UserState == DownloadFileType.MobileSmartsPlatform)
            {
                // complited is set only when no error is reported, and it must be set before Close
                // because OnClosing copies it into DialogResult.
                Dispatcher.BeginInvoke((Action)delegate()
                {
                    if (e.Error == null)
                        complited = true;

                    Close();
                });
            }
        }

        private void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if ((DownloadFileType)e.UserState == DownloadFileType.MobileSmartsPlatform)
            {
                Dispatcher.BeginInvoke((Action)delegate()
                {
                    progressBar.Value = e.ProgressPercentage;
                });
            }
        }
    }
}
