/*
 * Merges duplicate brands. Two brands count as duplicates when their names match after one pair of
 * surrounding quotes is stripped, the name is trimmed and it is upper-cased. Each selected brand
 * acts as the keeper: any other brand in the database with the same normalized name gives its
 * manufacturers to the keeper, has templates repointed and dress-model brand names rewritten, and
 * is then removed. A null name is first replaced with "", and all changes are saved once at the
 * end.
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
    [Description("Исправление брендов")]
    [Export(typeof(IFixDB))]
    public class AFixBrands : IFixDB
    {
        private IDatabaseManagerFactory _manager;

        public AFixBrands()
        {
            // Taken again at the start of DoFix, so the value set here is used only by Items
            // before a fix runs.
            _manager = ViewModelLocator.Instance.Get<IDatabaseManagerFactory>();
        }

        public IEnumerable<object> Items
        {
            get
            {
                // Ordered by ID, so with no selection the lower ID is met first and kept. For
                // example, brand 3 "Foo" and brand 7 "\"foo\"" end with 7 merged into 3.
                return _manager.Database.Brands.OrderBy(x => x.ID);
            }
        }

        public IEnumerable<object> SelectedItems { get; set; }

        public void DoFix(Action<int, string> setPercents)
        {
            _manager = ViewModelLocator.Instance.Get<IDatabaseManagerFactory>();
            // A null SelectedItems means every brand is processed.
            var selItems = SelectedItems == null ? Items.Cast<BrandName>().ToArray() : SelectedItems.Cast<BrandName>().ToArray();
            if (selItems.Any())
            {
                int i = selItems.Count();
                int j = 0;
                var delItems = new List<object>();
                foreach (var item in selItems)
                {
                    j++;
                    // Integer percentage. For example, item 3 of 7 gives 300/7 = 42.
                    setPercents.Invoke(Convert.ToInt32((j * 100) / i), "");
                    // Skips brands that were already removed as a duplicate of an earlier keeper.
                    if (!delItems.Contains(item))
                    {
                        if (item.Name == null)
                        {
                            Fixer.Log(setPercents, "Корректируем null у бренда - " + item.ID, -1);
                            item.Name = "";
                        }
                        // Searches the whole Brands set, not only the selection, so duplicates
                        // outside the selection are merged too.
                        var dl = _manager.Database.Brands.Where(n => n.ID != item.ID && FixString(n.Name).Trim().ToUpperInvariant() == FixString(item.Name).Trim().ToUpperInvariant()).ToArray();
                        if (dl.Any())
                        {
                            foreach (var brand in dl)
                            {
                                if (!delItems.Contains(brand))
                                {
                                    Fixer.Log(setPercents, "Удаляем дубль брендов - " + brand.ID + " " + brand.Name, -1);
                                    foreach (var manufacture in brand.Manufacturers)
                                    {
                                        if (!item.Manufacturers.Contains(manufacture))
                                        {
                                            item.Manufacturers.Add(manufacture);
                                        }
                                    }
                                    // Cleared after the manufacturers are copied to the keeper, so
                                    // the removed brand keeps no links.
                                    brand.Manufacturers.Clear();
                                    foreach (var dd in _manager.Database.DressModelTemplates.Where(x => x.BrandName == brand).ToArray())
                                    {
                                        dd.BrandName = item;
                                    }
                                    // Dress models are matched by brand name, not by reference,
                                    // and the Name on their BrandName object is overwritten with
                                    // the keeper's name.
                                    foreach (var dd in _manager.Database.DressModels.Where(x => x.BrandName.Name == brand.Name).ToArray())
                                    {
                                        dd.BrandName.Name = item.Name;
                                    }
                                    brand.UsedIn.Clear();
                                    delItems.Add(brand);
                                    _manager.Database.Brands.Remove(brand);
                                }
                            }
                        }
                    }
                }
                // Only this one save persists the changes. Nothing is saved when the selection is
                // empty.
                _manager.Database.SaveChanges();
            }
        }

        /// <summary>
        /// Strips one pair of quotes only when the string both starts and ends with one, so
        /// "\"Abc\"" becomes "Abc". Null becomes "".
        /// </summary>
        private string FixString(string str)
        {
            if (str != null && str.StartsWith("\"") && str.EndsWith("\""))
            {
                return str.Substring(1, str.Length - 2);
            }
            return str ?? "";
        }

    }
}
