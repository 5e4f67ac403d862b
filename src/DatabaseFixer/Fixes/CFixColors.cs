/*
 * Merges color records whose names match after trimming and upper-casing by keeping one record of
 * each group and deleting the rest. It also turns null names into empty strings. DoFix walks the
 * colors with default ones first, so a default color is the one kept when its group contains one.
 * itemsToSkip holds colors already removed, so they are neither kept nor removed a second time.
 * All changes are written with one SaveChanges at the end.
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
    [Description("Исправление цветов")]
    public class CFixColors : IFixDB
    {
        private Managers.IDatabaseManagerFactory _manager;

        public CFixColors()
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

            // OrderBy on !IsDefault sorts false before true, so records with IsDefault set come
            // first and become the kept record of their duplicate group.
            var colorsFixIds = _manager.Database.Colors.OrderBy(x => !x.IsDefault).ToArray();

            List<object> itemsToSkip = new List<object>();
            if (colorsFixIds.Any())
            {
                int progressMaxValue = colorsFixIds.Count();
                int currentValue = 0;
                foreach (var colorItem in colorsFixIds)
                {
                    var item = colorItem;
                    currentValue++;
                    // Progress is reported with an empty message, so with 3 colors the values are
                    // 33, 66 and 100.
                    setPercents(Convert.ToInt32(currentValue * 100 / progressMaxValue), "");

                    // A color already removed as a duplicate of an earlier one is not used as a
                    // kept record.
                    if (!itemsToSkip.Contains(item))
                    {

                        if (item.Name == null)
                        {
                            Fixer.Log(setPercents, "Корректируем null у цвета - " + item.ID.ToString(), -1);

                            item.Name = "";
                        }

                        // The comparison ignores surrounding spaces and case, so " Red" and "RED "
                        // match. Other records with a null name are left out of the comparison.
                        var sameNameItems = _manager.Database.Colors.Where(x => x.ID != item.ID && x.Name != null && x.Name.Trim().ToUpperInvariant() == item.Name.Trim().ToUpperInvariant()).ToArray();
                        if (sameNameItems.Any())
                        {
                            foreach (var color in sameNameItems)
                            {
                                if (!itemsToSkip.Contains(color))
                                {
                                    Fixer.Log(setPercents, "Удаляем дубль цвета - " + color.ID.ToString() + " " + color.Name, -1);

                                    // For each dress model whose referenced color has exactly the
                                    // duplicate's untrimmed name, that referenced color's Name is
                                    // set to the kept item's name.
                                    foreach (var dressModel in _manager.Database.DressModels.Where(x => x.Color.Name == color.Name).ToArray())
                                    {
                                        dressModel.Color.Name = item.Name;
                                    }

                                    // The color is added to the list before it is removed, so
                                    // later passes of the outer loop skip it both as a kept record
                                    // and as a duplicate.
                                    itemsToSkip.Add(color);
                                    _manager.Database.Colors.Remove(color);
                                }
                            }
                        }

                    }
                }

                _manager.Database.SaveChanges();
            }
        }

    }

}
