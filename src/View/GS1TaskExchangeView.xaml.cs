/*
 * Shows a modal exchange task dialog through DialogHelper. Its check boxes write their state into
 * their own CommandParameter, true when checked and false when unchecked, so a bound command
 * receives the current state.
 */
using System.Windows;
using System.Windows.Controls;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using DevExpress.Xpf.Editors;

namespace Alnotor.RFID.KIZ.WPF.View
{
    public partial class GS1TaskExchangeView : IGS1TaskExchangeView
    {
        public GS1TaskExchangeView()
        {
            InitializeComponent();
        }

        public bool? ShowDialog(object owner)
        {
            return DialogHelper.ShowDialog(this, owner);
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            SetParameter(sender, true);
        }

        /// <summary>
        /// Senders that are not CheckEdit controls are ignored.
        /// </summary>
        private static void SetParameter(object sender, bool value)
        {
            var checkEdit = sender as CheckEdit;
            if (checkEdit != null)
                checkEdit.CommandParameter = value;
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            SetParameter(sender, false);
        }
    }
}
