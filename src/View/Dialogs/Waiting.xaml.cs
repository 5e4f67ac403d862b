/*
 * Progress window of WaitingService. The service creates it on its own thread and calls it only
 * through that thread's dispatcher: title, message, percent and info lines. The window is hidden
 * between runs and shown again, so every showing starts with an empty info list and a running
 * (indeterminate) bar until the first percent arrives. While it is shown and CanClose is off,
 * the user cannot close it.
 */
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using System;
using System.ComponentModel;
using System.Windows;

namespace Alnotor.RFID.KIZ.WPF.View.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для Waiting.xaml
    /// </summary>
    public partial class Waiting : Window, IWaiting
    {
        public Waiting()
        {
            InitializeComponent();
            IsVisibleChanged += Waiting_IsVisibleChanged;
        }

        /// <summary>
        /// Может ли пользователь закрыть окно.
        /// </summary>
        public bool CanClose { get; set; }

        public void SetTitle(string title)
        {
            Title = title;
        }

        public void SetContent(string content)
        {
            tbContent.Text = content;
        }

        /// <summary>
        /// Percent from 0 to 100.
        /// </summary>
        public void SetPercent(double value)
        {
            progressBar.IsIndeterminate = false;
            progressBar.Value = value;
        }

        /// <summary>
        /// Adds a line to the list under the bar and scrolls to it.
        /// </summary>
        public void AddInfo(string line)
        {
            lbInfo.Visibility = Visibility.Visible;
            lbInfo.Items.Add(line);
            lbInfo.ScrollIntoView(line);
        }

        private void Waiting_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                lbInfo.Items.Clear();
                lbInfo.Visibility = Visibility.Collapsed;
                progressBar.Value = 0;
                progressBar.IsIndeterminate = true;
            }
        }

        /// <summary>
        /// Only a shown window refuses to close: the service hides it after each run and closes it
        /// hidden when it is disposed.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (IsVisible && !CanClose)
                e.Cancel = true;
            base.OnClosing(e);
        }

        #region IDialogView

        public bool? ShowDialog(object owner)
        {
            Owner = owner as Window;
            return ShowDialog();
        }

        void IDialogView.Close()
        {
            Close();
        }

        bool? IDialogView.DialogResult
        {
            get { return DialogResult; }
            set { DialogResult = value; }
        }

        event EventHandler IDialogView.Closed
        {
            add { base.Closed += value; }
            remove { base.Closed -= value; }
        }

        #endregion
    }
}
