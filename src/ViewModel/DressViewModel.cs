/*
 * A view model that lists dress model templates for a WPF view and offers commands to edit or
 * remove one. DressModels returns FilteredDressModelTemplates from the injected database service
 * on every read. Editing opens the CreateDressModelTemplate dialog through the ViewModelLocator
 * singleton. Removing asks the user to confirm, then deletes the template and saves. Both commands
 * do nothing when given a null template.
 */
using System.Collections.Generic;
using System.Windows;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace Alnotor.RFID.KIZ.WPF.ViewModel
{
    public class DressViewModel : ViewModelBase
    {
        private readonly Services.IDatabase _database;

        public DressViewModel(Services.IDatabase database)
        {
            _database = database;
        }

        public ICollection<DressModelTemplate> DressModels
        {
            get { return _database.FilteredDressModelTemplates; }
        }

        private RelayCommand<DressModelTemplate> _EditCommand;
        public RelayCommand<DressModelTemplate> EditCommand
        {
            get
            {
                // Created once and cached; null is passed as ShowDialog's first argument and the
                // chosen template as its second.
                return _EditCommand
                    ?? (_EditCommand = new RelayCommand<DressModelTemplate>(
                    DressModelTemplate =>
                    {
                        if (DressModelTemplate != null)
                        {
                            ViewModelLocator.Instance.CreateDressModelTemplate.ShowDialog(null, DressModelTemplate);
                        }
                    }));
            }
        }

        private RelayCommand<DressModelTemplate> _removeCommand;
        public RelayCommand<DressModelTemplate> RemoveCommand
        {
            get
            {
                return _removeCommand
                    ?? (_removeCommand = new RelayCommand<DressModelTemplate>(
                    DressModelTemplate =>
                    {
                        // The null check runs first, so ModelName is never read for a null
                        // argument; only a Yes answer continues.
                        if (DressModelTemplate != null && MessageBox.Show(string.Format("Вы уверены, что хотите удалить [{0}]?", DressModelTemplate.ModelName), "Запрос на удаление", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            // Removes from the full DressModelTemplates collection, not the
                            // filtered one shown in DressModels. SaveChanges follows at once to
                            // persist the deletion.
                            _database.DressModelTemplates.Remove(DressModelTemplate);
                            _database.SaveChanges();
                        }
                    }));
            }
        }
    }
}
