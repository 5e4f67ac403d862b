/*
 * Colour-picking window closed through its Close command. A boolean command parameter becomes the
 * dialog result seen by the code that opened it with ShowDialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;

namespace Alnotor.RFID.KIZ.WPF.View
{
    /// <summary>
    /// Логика взаимодействия для ColorSelection.xaml
    /// </summary>
    public partial class ColorSelection : Window, System.ComponentModel.INotifyPropertyChanged, IGetColor
    {
        public ColorSelection()
        {
            InitializeComponent();
        }

        public bool? ShowDialog(object owner)
        {
            return DialogHelper.ShowDialog(this, owner);
        }

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;


        #endregion

        protected void OnPropertyChanged(String name = "")
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }

        private void Close_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always executable, so the Close controls stay enabled.
            e.CanExecute = true;
        }

        private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The is test also rejects null, so only true or false closes the window and any other
            // parameter does nothing.
            if (e.Parameter is Boolean)
            {
                this.DialogResult = ((Boolean)e.Parameter);
                this.Close();
            }
        }
    }
}
