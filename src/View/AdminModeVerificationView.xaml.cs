/*
 * Asks for an admin password in a modal window whose apply button stays disabled while the
 * password box is empty. The print and save buttons receive the licDoc element as their command
 * parameter when clicked.
 */
using System.Windows;
using System.Windows.Controls;
using Alnotor.RFID.KIZ.WPF.View.Abstract;

namespace Alnotor.RFID.KIZ.WPF.View
{
    public partial class AdminModeVerificationView : IAdminModeVerification
    {
        public AdminModeVerificationView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The owner argument is not used; the application's main window is always made the owner.
        /// </summary>
        public bool? ShowDialog(object owner)
        {
            Owner = (Window)Application.Current.MainWindow;
            return ShowDialog();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            CanApply();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            CanApply();
        }

        private void CanApply()
        {
            btApplyAdmin.IsEnabled = !string.IsNullOrEmpty(tbPassword.Text);
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            BtnSetParameterDoc(sender);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            BtnSetParameterDoc(sender);
        }

        /// <summary>
        /// Click is raised before the button runs its command, so the parameter set here reaches
        /// that command.
        /// </summary>
        private void BtnSetParameterDoc(object sender)
        {
            var btn = sender as Button;
            if (btn != null)
                btn.CommandParameter = licDoc;
        }

    }
}
