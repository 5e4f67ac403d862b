/*
 * Shown after an online exchange failed or was broken off; offers to save the models to an Excel
 * file for a manual upload to GS1 (ProcessGtinOnlineBreakViewModel.SaveFileCommand).
 */
using System.Windows;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;

namespace Alnotor.RFID.KIZ.WPF.View.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для ProcessGtinOnlineBreak.xaml
    /// </summary>
    public partial class ProcessGtinOnlineBreak : Window, IProcessGtinOnlineBreak
    {
        public ProcessGtinOnlineBreak()
        {
            InitializeComponent();
        }

        public bool? ShowDialog(object owner)
        {
            return DialogHelper.ShowDialog(this, owner);
        }
    }
}
