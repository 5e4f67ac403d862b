/*
 * Hides and restores dress model templates by toggling their IsHide flag rather than deleting
 * them. Each change is saved through the shared database, and then the filtered template list is
 * refreshed so views drop or show the template.
 */
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.Services;

namespace Alnotor.RFID.KIZ.WPF.Managers.EntityFramework
{
    public class DressModelTemplateManager : IDressModelTemplateManager
    {
        private readonly IDatabaseManagerFactory _databaseManagerFactory;

        public DressModelTemplateManager(IDatabaseManagerFactory databaseManagerFactory)
        {
            _databaseManagerFactory = databaseManagerFactory;
        }

        public void RemoveTemplate(DressModelTemplate dressModelTemplate)
        {
            var database = _databaseManagerFactory.Database;

            dressModelTemplate.IsHide = true;
            database.SaveChanges();
            database.FilteredDressModelTemplates.Refresh();

            // Models are told that their list changed, since hiding a template affects them.
            _databaseManagerFactory.DressModelManager.RaiseDressModelListChange();
        }

        public void RecoverTemplate(DressModelTemplate dressModelTemplate)
        {
            // A template that is not hidden is left as it is, with no save and no refresh.
            if (dressModelTemplate.IsHide)
            {
                var database = _databaseManagerFactory.Database;

                dressModelTemplate.IsHide = false;
                database.SaveChanges();
                database.FilteredDressModelTemplates.Refresh();

                // Models are told that their list changed, since restoring a template affects them.
                _databaseManagerFactory.DressModelManager.RaiseDressModelListChange();
            }
        }
    }
}
