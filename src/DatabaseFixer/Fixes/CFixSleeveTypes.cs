/*
 * Replaces null GS1Value and Name values on sleeve type records with empty strings. Items lists
 * only the sleeve types that have a null in either field. DoFix works on SelectedItems when it is
 * set and otherwise on Items. It logs progress for each record and saves once at the end.
 */
using Ninject;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;

namespace Alnotor.RFID.KIZ.WPF.DatabaseFixer.Fixes
{
    [Export(typeof(IFixDB))]
    [Description("Исправление типов рукавов")]
    public class CFixSleeveTypes : IFixDB
    {
        private Managers.IDatabaseManagerFactory _manager;

        public CFixSleeveTypes()
        {
            _manager = ViewModel.ViewModelLocator.Instance.Get<Managers.IDatabaseManagerFactory>();
        }

        public IEnumerable<object> Items
        {
            get
            {
                // This returns an unmaterialized query, so each enumeration queries the set again
                // and reflects its current state.
                return _manager.Database.SleeveTypes.Where(x => x.GS1Value == null || x.Name == null);
            }
        }
        public IEnumerable<object> SelectedItems { get; set; }

        public void DoFix(Action<int, string> setPercents)
        {
            // Each cast needs the sequence object itself to implement IEnumerable<DB.SleeveType>.
            // ToArray then fixes the list before any record is changed.
            var sleeveTypesFixIds = (SelectedItems == null ? (IEnumerable<DB.SleeveType>)Items : (IEnumerable<DB.SleeveType>)SelectedItems).ToArray();
            if (sleeveTypesFixIds.Any())
            {
                int progressMaxValue = sleeveTypesFixIds.Count();
                int currentValue = 0;
                foreach (var sleeveType in sleeveTypesFixIds)
                {
                    currentValue++;
                    // With 2 records, the progress values are 50 and 100.
                    Fixer.Log(setPercents, "Корректируем null в типе рукава - " + sleeveType.ID.ToString(), Convert.ToInt32(currentValue * 100 / progressMaxValue));

                    if (sleeveType.GS1Value == null)
                    {
                        sleeveType.GS1Value = "";
                    }

                    if (sleeveType.Name == null)
                    {
                        sleeveType.Name = "";
                    }

                }

                // This is reached only when the list is not empty, and it writes all edits from
                // the loop in one call.
                _manager.Database.SaveChanges();
            }
        }

    }

}
