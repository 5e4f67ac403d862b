/*
 * Modal window for creating a garment model template, or editing one when given an existing
 * template. Its data lives in the CreateDressModelTemplateViewModel found in DataContext. A true
 * Close parameter saves through the view model and closes only when saving succeeds, while false
 * or no parameter closes without saving. The image button passes a chosen picture path to the view
 * model.
 */
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;

namespace Alnotor.RFID.KIZ.WPF.View
{
    /// <summary>
    /// Логика взаимодействия для CreateDressModelTemplate.xaml
    /// </summary>
    public partial class CreateDressModelTemplate : ICreateDressModelTemplate 
    {
        public CreateDressModelTemplate()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Relies on InitializeComponent in the chained constructor having set the DataContext; if
        /// it is not a CreateDressModelTemplateViewModel, the cast gives null and the Edit call
        /// throws.
        /// </summary>
        public CreateDressModelTemplate(DressModelTemplate DressModelTemplate)
            : this()
        {
            (this.DataContext as CreateDressModelTemplateViewModel).Edit(DressModelTemplate);
        }

        #region IDialogView Members

        /// <summary>
        /// Метод отображения представления, как диалогового окна
        /// </summary>
        /// <param name="owner">Владелец диалогового окна</param>
        /// Контроллер использует этот метод, что бы отображать диалоговое окно 
        public bool? ShowDialog(object owner)
        {
            return DialogHelper.ShowDialog(this, owner);
        }

        #endregion

        

        void Close_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }
        void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            if (e.Parameter == null)
            {
                this.Close();
                return;
            }

            // A non-null parameter must be a bool, or this cast throws.
            if ((bool)e.Parameter)
            {
                var vm = (this.DataContext as CreateDressModelTemplateViewModel);
                if (vm != null)
                {
                    // When Save returns false the window stays open with the entered data.
                    if (vm.Save())
                    {
                        this.Close();
                    }
                }
            }
            else
            {
                this.Close();
            }
        }

        private void SelectImage_Click(object sender, RoutedEventArgs e)
        {
            var vm = (this.DataContext as CreateDressModelTemplateViewModel);
            if (vm == null)
            {
                return;
            }

            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Title = "Выберите изображение модели...";
            ofd.DefaultExt = "epf";
            ofd.Filter = "Изображения (*.bmp;*.jpg;*.gif;*.png)|*.bmp;*.jpg;*.gif;*.png|All files (*.*)|*.*";
            ofd.CheckFileExists = true;

            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Only the chosen path is handed over, and cancelling the file dialog leaves the
                // current path unchanged.
                vm.PathToMainImage = ofd.FileName;
            }
        }
    }
}
