/*
 * Shows the about box bound to the shared KIZApp instance, closes it when it loses focus, and
 * passes support link clicks to that instance.
 */
using System;
using Alnotor.Core;
using System.ComponentModel;
using System.Windows;

namespace Alnotor.RFID.KIZ.WPF.View
{
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();

            this.DataContext = KIZApp.Instance;
        }

        /// <summary>
        /// Set when closing starts, so deactivation during the close does not call Close again.
        /// </summary>
        private bool _closing;

        protected override void OnClosing(CancelEventArgs e)
        {
            _closing = true;
            base.OnClosing(e);
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            if (!_closing)
                Close();
        }

        
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            KIZApp.Instance.UriReferenceToSupport();
        }
    }
}
