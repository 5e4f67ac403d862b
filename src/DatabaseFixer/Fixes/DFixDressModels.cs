/*
 * Normalizes dress models in three steps, then saves once at the end. A main fur name that lists
 * several furs is split into the first fur and extra OtherFurs entries. An empty label name is
 * filled from FullName up to its first comma. A label name containing a comma is cut at that comma
 * when the model has no GTIN.
 */
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.HardTypes;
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
    [Description("Исправление изделий")]
    [Export(typeof(IFixDB))]
    public class DFixDressModels : IFixDB
    {
        private IDatabaseManagerFactory _manager;

        public DFixDressModels()
        {
            _manager = ViewModelLocator.Instance.Get<IDatabaseManagerFactory>();
        }


        public IEnumerable<object> Items
        {
            get
            {
                return _manager.Database.DressModels;
            }
        }

        public IEnumerable<object> SelectedItems { get; set; }

        public void DoFix(Action<int, string> setPercents)
        {
            var selItems = SelectedItems == null ? Items.Cast<DressModel>().ToArray() : SelectedItems.Cast<DressModel>().ToArray();
            if (selItems.Any())
            {
                int i = selItems.Count();
                int j = 0;
                // Iterates a copy of the array, so changes to the models do not disturb the loop.
                foreach (var item in selItems.ToArray())
                {
                    j++;
                    setPercents.Invoke(Convert.ToInt32((j * 100) / i), "");
                    // Splits on '+', ',' and ';' and drops empty parts. For example, "Mink + Fox,
                    // Sable" becomes "Mink ", " Fox ", " Sable".
                    var furs = (item.MainFur.Name ?? "").Split(new[] { '+', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                    // Also true for one part plus a comma, for example "Mink," becomes "Mink" with
                    // no others added.
                    if (furs.Length > 1 || (item.MainFur.Name ?? "").Contains(","))
                    {
                        item.MainFur.Name = (furs[0] ?? "").Trim();
                        var others = item.OtherFurs.ToList();
                        foreach (string fur in furs)
                        {
                            // Skips parts equal to the new main fur and names already present, so
                            // repeated runs add no duplicates.
                            if ((fur ?? "").Trim() != (furs[0] ?? "").Trim() && !others.Any(x => x.Name == (fur ?? "").Trim()))
                            {
                                others.Add(new FixedItem
                                {
                                    Name = (fur ?? "").Trim()
                                });
                            }
                        }
                        // Assigns the extended list back, because the additions were made to a
                        // copy.
                        item.OtherFurs = others;
                    }
                    if (item.LabelName == null || string.IsNullOrEmpty(item.LabelName.Name))
                    {
                        Fixer.Log(setPercents, "Найдено пустое наименование " + item.ID, -1);
                        Fixer.Log(setPercents, "Пытаемся выделить наименование до запятой " + item.ID + " " + item.FullName, -1);
                        // For example, "Coat, mink" gives "Coat". A comma at index 0 is ignored
                        // and the whole FullName is kept.
                        string nm = item.FullName.IndexOf(",") > 0 ? item.FullName.Substring(0, item.FullName.IndexOf(",")) : item.FullName;
                        item.LabelName.Name = nm;
                    }
                    // Ensures the name is not null before the Contains check below.
                    if (string.IsNullOrEmpty(item.LabelName.Name))
                    {
                        item.LabelName.Name = "";
                    }
                    // Only models without a GTIN are cut. For example, "Coat, long" becomes
                    // "Coat".
                    if (item.LabelName.Name.Contains(",") && string.IsNullOrEmpty(item.GTIN))
                    {
                        Fixer.Log(setPercents, "Найдено составное наименование, отрезаем до первой запитой " + item.ID + " " + item.LabelName.Name, -1);
                        item.LabelName.Name = item.LabelName.Name.Substring(0, item.LabelName.Name.IndexOf(","));
                    }
                }
                // A single save covers all models processed in this run.
                _manager.Database.SaveChanges();
            }
        }
    }
}
