/*
 * Replaces null GS1Value and Name values on collar type records with empty strings and saves the
 * result. It is exported through MEF as one IFixDB implementation, labelled by its Description
 * attribute. DoFix gets the database factory from the locator and collects every collar type that
 * has a null in either field. It then reports progress for each record through Fixer.Log and
 * writes all edits with a single SaveChanges after the loop.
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
    [Description("Исправление типов воротников")]
    public class CFixCollarTypes : IFixDB
    {
        private Managers.IDatabaseManagerFactory _manager;

        public CFixCollarTypes()
        {
            _manager = ViewModel.ViewModelLocator.Instance.Get<Managers.IDatabaseManagerFactory>();
        }

        public IEnumerable<object> Items
        {
            get
            {
                return _manager.Database.Countries;
            }
        }
        public IEnumerable<object> SelectedItems { get; set; }

        public void DoFix(Action<int, string> setPercents)
        {
            var _manager = ViewModel.ViewModelLocator.Instance.Get<Managers.IDatabaseManagerFactory>();

            // ToArray takes the matching records before any of them are changed, so the loop works
            // over a fixed list whose length sets the progress total.
            var collarTypesFixIds = _manager.Database.CollarTypes.Where(x => x.GS1Value == null || x.Name == null).ToArray();
            if (collarTypesFixIds.Any())
            {
                int progressMaxValue = collarTypesFixIds.Length;
                int currentValue = 0;
                foreach (var collarType in collarTypesFixIds)
                {
                    currentValue++;
                    // The integer division runs before Convert.ToInt32, so with 4 records the
                    // reported values are 25, 50, 75 and 100.
                    Fixer.Log(setPercents, "Корректируем null в типе воротника - " + collarType.ID.ToString(), Convert.ToInt32(currentValue * 100 / progressMaxValue));

                    if (collarType.GS1Value == null)
                    {
                        collarType.GS1Value = "";
                    }

                    if (collarType.Name == null)
                    {
                        collarType.Name = "";
                    }

                }

                // This runs only when at least one record matched, and it writes every edit from
                // the loop in one call.
                _manager.Database.SaveChanges();
            }
        }

    }

}
