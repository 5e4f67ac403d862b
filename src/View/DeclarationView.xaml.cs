/*
 * Customs declaration dialog used through two static helpers. CreateNew shows an empty form and
 * returns the declaration built by its view model, or null if not confirmed. Edit loads an
 * existing declaration into the view model, shows the form and reports whether it was confirmed
 * and applied. The Close command sets the dialog result from a boolean parameter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Alnotor.RFID.KIZ.WPF.ViewModel;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using Alnotor.RFID.KIZ.DB;

namespace Alnotor.RFID.KIZ.WPF.View
{
    /// <summary>
    /// Логика взаимодействия для DeclarationView.xaml
    /// </summary>
    public partial class DeclarationView : Window
    {
        public DeclarationView()
        {
            InitializeComponent();
        }

        public static Declaration CreateNew()
        {
            var dw = new DeclarationView();
            var result = dw.ShowDialog();
            if (result == true)
            {
                return (dw.DataContext as DeclarationViewModel).CreateNew();
            }
            return null;
        }

        internal static Boolean Edit(Declaration declaration)
        {
            var dw = new DeclarationView();
            var vm = (dw.DataContext as DeclarationViewModel);
            vm.Set(declaration);
            var result = dw.ShowDialog();
            // Because of short-circuit evaluation, Apply runs only after a confirmed dialog, so a
            // cancelled edit applies nothing.
            return result == true && vm.Apply();
        }

        private void Close_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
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
