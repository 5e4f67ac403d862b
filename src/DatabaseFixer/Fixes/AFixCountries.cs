/*
 * Merges duplicate countries, where a duplicate has the same GS1Value and the same Name after
 * trimming and upper-casing. Each selected country acts as the keeper: duplicates give it their
 * manufacturers, have their dress-model templates pointed at it, and are removed. All changes are
 * saved once at the end.
 */
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.ViewModel;
using Ninject;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;

namespace Alnotor.RFID.KIZ.WPF.DatabaseFixer.Fixes
{
    [Export(typeof(IFixDB))]
    [Description("Исправление стран")]
    public class AFixCountries : IFixDB
    {
        private IDatabaseManagerFactory _manager;
        public AFixCountries()
        {
            _manager = ViewModelLocator.Instance.Get<IDatabaseManagerFactory>();
        }

        public IEnumerable<object> Items
        {
            get
            {
                // Not ordered, so which country in a duplicate group survives depends on the set's
                // enumeration order.
                return _manager.Database.Countries;
            }
        }

        public IEnumerable<object> SelectedItems { get; set; }

        public void DoFix(Action<int, string> setPercents)
        {
            // A null SelectedItems means every country is processed.
            var selItems = SelectedItems == null ? Items.Cast<Country>().ToArray() : SelectedItems.Cast<Country>().ToArray();
            if (selItems.Any())
            {
                int i = selItems.Count();
                int j = 0;
                var delItems = new List<object>();
                foreach (var item in selItems)
                {
                    j++;
                    // Integer percentage of items handled, for example 1 of 4 gives 25.
                    setPercents.Invoke(Convert.ToInt32((j * 100) / i), "");
                    // Countries already removed as duplicates are not used as keepers.
                    if (!delItems.Contains(item))
                    {
                        // Both fields must match. Unlike the brand fix, there is no quote
                        // stripping and no replacement of null values.
                        var dl = _manager.Database.Countries.Where(n => n.ID != item.ID &&
                                                                        n.GS1Value.Trim().ToUpperInvariant() == item.GS1Value.Trim().ToUpperInvariant() &&
                                                                        n.Name.Trim().ToUpperInvariant() == item.Name.Trim().ToUpperInvariant()).ToArray();
                        if (dl.Any())
                        {
                            foreach (var country in dl)
                            {
                                if (!delItems.Contains(country))
                                {
                                    Fixer.Log(setPercents, "Удаляем дубль страны - " + country.ID + " " + country.Name, -1);
                                    foreach (var manufacture in country.Manufacturers)
                                    {
                                        if (!item.Manufacturers.Contains(manufacture))
                                        {
                                            item.Manufacturers.Add(manufacture);
                                        }
                                    }
                                    // Cleared only after the links have been copied to the keeper.
                                    country.Manufacturers.Clear();
                                    foreach (var dd in _manager.Database.DressModelTemplates.Where(x => x.Country == country).ToArray())
                                    {
                                        dd.Country = item;
                                    }
                                    // Recording the removed country stops it from being removed
                                    // twice or becoming a keeper later in the loop.
                                    delItems.Add(country);
                                    _manager.Database.Countries.Remove(country);
                                }
                            }
                        }
                    }
                }
                // One save at the end writes all merges together.
                _manager.Database.SaveChanges();
            }
        }
    }
}
