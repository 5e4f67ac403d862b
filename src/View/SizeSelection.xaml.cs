/*
 * Size-picking window that closes itself when its Close command runs with a boolean parameter.
 * That value becomes the dialog result returned to the code that opened the window with
 * ShowDialog.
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
    /// Логика взаимодействия для SizeSelection.xaml
    /// </summary>
    public partial class SizeSelection : Window, System.ComponentModel.INotifyPropertyChanged, IGetSize
    {
        public SizeSelection()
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
            // Close is always executable, so controls bound to it are never disabled.
            e.CanExecute = true;
        }

        private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A null or non-boolean parameter leaves the window open and the dialog result unset.
            if (e.Parameter != null)
            {
                if (e.Parameter is bool)
                {
                    this.DialogResult = ((bool)e.Parameter);
                    this.Close();
                }
            }
        }
    }
}
