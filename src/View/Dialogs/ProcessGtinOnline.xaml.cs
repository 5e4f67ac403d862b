/*
 * Progress dialog of an online exchange with GS1 or the marking system: the stage reported by
 * ProcessGtinOnlineViewModel, and the button that breaks the exchange off. The view model closes
 * the window when the exchange ends; the user cannot close it while the view model's CanClose is
 * false.
 */
using System.ComponentModel;
using System.Windows;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs;

namespace Alnotor.RFID.KIZ.WPF.View.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для ProcessGtinOnline.xaml
    /// </summary>
    public partial class ProcessGtinOnline : Window, IProcessGtinOnline
    {
        public ProcessGtinOnline()
        {
            InitializeComponent();
        }

        public bool? ShowDialog(object owner)
        {
            return DialogHelper.ShowDialog(this, owner);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            var viewModel = DataContext as ProcessGtinOnlineViewModel;
            if (viewModel != null && !viewModel.CanClose)
            {
                e.Cancel = true;
            }
        }
    }
}
