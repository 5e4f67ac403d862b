/*
 * Modal settings wizard window that controllers drive through ISettingsWizard. They show it with
 * an owner, read or preset the entered password, set its result, close it and watch for its
 * closing. The explicit IDialogView members forward to the base window. Password reads and writes
 * the PasswordBox directly because PasswordBox.Password is a plain property that cannot be
 * data-bound.
 */
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.Helpers;
using System;
using System.Windows.Controls;

namespace Alnotor.RFID.KIZ.WPF.View
{
    /// <summary>
    /// Логика взаимодействия для SettingsWizard.xaml
    /// </summary>
    public partial class SettingsWizard : ISettingsWizard
    {
        public SettingsWizard()
        {
            InitializeComponent();
             
        }

        #region IDialogView Members

        /// <summary>
        /// Метод отображения представления, как диалогового окна
        /// </summary>
        /// <param name="owner">Владелец диалогового окна</param>
        /// Контроллер использует этот метод, что бы отображать диалоговое окно 
        public bool? ShowDialog(object owner)
        {
            // Unlike the organisation dialog, this one hands the caller's owner on to
            // DialogHelper.
            return DialogHelper.ShowDialog(this, owner);
        }

        #endregion 

        public String Password
        {
            get { return PasswordBox.Password; }
            set{PasswordBox.Password = value;}
        }
        
        void IDialogView.Close()
        {
            base.Close();
        }

        bool? IDialogView.DialogResult
        {
            get
            {
                return base.DialogResult;
            }
            set
            {
                base.DialogResult = value;
            }
        }

        event System.EventHandler IDialogView.Closed
        {
            add
            {
                base.Closed += value;
            }
            remove
            {
                base.Closed -= value;
            }
        }
    }
}
