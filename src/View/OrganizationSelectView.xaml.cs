/*
 * Window for choosing an organisation, which controllers reach only through
 * IOrganizationSelectView. Through that interface they show it modally, close it, set its result
 * and listen for its closing without knowing the WPF window type. The explicit IDialogView members
 * pass straight through to the base window's Close, DialogResult and Closed.
 */
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;

namespace Alnotor.RFID.KIZ.WPF.View
{
    /// <summary>
    /// Логика взаимодействия для OrganizationSelectView.xaml
    /// </summary>
    public partial class OrganizationSelectView : IOrganizationSelectView
    {
        public OrganizationSelectView()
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
            // The owner argument is not passed on, so DialogHelper always receives null here.
            return DialogHelper.ShowDialog(this, null);
        }

        #endregion
        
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
                // In WPF, setting DialogResult on a window shown modally also closes it.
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
