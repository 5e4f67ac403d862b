/*
 * Repairs label names in one pass over a snapshot. An empty label is replaced, on each model that
 * uses it, by a label taken from the model's full name up to the first comma. A name containing a
 * comma is cut at that comma. Labels with the same trimmed, case-insensitive name are merged into
 * the one visited first. Models whose label changes through the first two cases get their FullName
 * rebuilt with ModelsHelper.GenerateLongName, and all changes are saved together at the end.
 */
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;

namespace Alnotor.RFID.KIZ.WPF.DatabaseFixer.Fixes
{
    [Description("Исправление наименований моделей")]
    [Export(typeof(IFixDB))]
    public class BFixLabelNames : IFixDB
    {
        IDatabaseManagerFactory _manager;

        public BFixLabelNames()
        {
            _manager = Ninject.ResolutionExtensions.Get<IDatabaseManagerFactory>(Alnotor.RFID.KIZ.WPF.ViewModel.ViewModelLocator.Instance);
        }

        public IEnumerable<object> Items
        {
            get
            {
                // DoFix ignores Items and SelectedItems and always works on every label name.
                return _manager.Database.LabelNames.OfType<object>();
            }
        }

        public IEnumerable<object> SelectedItems { get; set; }

        public void DoFix(Action<int, string> setPercents)
        {
            var mgr = Ninject.ResolutionExtensions.Get<IDatabaseManagerFactory>(Alnotor.RFID.KIZ.WPF.ViewModel.ViewModelLocator.Instance);
            // The snapshot allows labels to be added and removed during the loop; deleted ones are
            // skipped through removed.
            var toClear = mgr.Database.LabelNames.ToArray();
            var removed = new List<Object>();
            if (toClear.Any())
            {
                var any = toClear.Length;
                var counter = 0;
                foreach (var item in toClear)
                {
                    counter++;
                    setPercents(Convert.ToInt32((counter * 100) / any), "");
                    if (removed.Contains(item)) continue;
                    if (string.IsNullOrEmpty(item.Name))
                    {
                        Fixer.Log(setPercents, "Найдено пустое наименование " + item.ID);
                        foreach (var v in mgr.Database.DressModelTemplates.Where(x => x.LabelName == item).ToArray())
                        {
                            Fixer.Log(setPercents, "Пытаемся выделить наименование до запятой " + v.ID + " " + v.FullName);
                            // IndexOf > 0 keeps the whole FullName when it has no comma or starts
                            // with one. "Куртка, мех норки" gives "Куртка".
                            var name = v.FullName.IndexOf(",") > 0 ? v.FullName.Substring(0, v.FullName.IndexOf(",")) : v.FullName;
                            // Exact, case-sensitive match, unlike the trimmed upper-case
                            // comparison used for duplicates below.
                            var nlb = mgr.Database.LabelNames.FirstOrDefault(x => x.Name == name);
                            if (nlb == null)
                            {
                                Fixer.Log(setPercents, "Создаем новое наименование - " + name);
                                nlb = new DB.LabelName(name, false);
                                mgr.Database.LabelNames.Add(nlb);
                            }
                            v.LabelName = nlb;
                            // The full name is rebuilt only after the new label has been assigned
                            // to the model.
                            var longname = DB.Helpers.ModelsHelper.GenerateLongName(v);
                            Fixer.Log(setPercents, "Меняем полное наименование у модели с " + v.ID + " " + v.FullName + " на " + longname);
                            v.FullName = longname;
                        }
                        removed.Add(item);
                        mgr.Database.LabelNames.Remove(item);
                    }
                    else
                    {
                        if (item.Name.Contains(","))
                        {
                            Fixer.Log(setPercents, "Найдено составное наименование, отрезаем до первой запитой " + item.ID + " " + item.Name);
                            // "Пальто, норка" becomes "Пальто"; a name that starts with a comma
                            // becomes empty.
                            item.Name = item.Name.Substring(0, item.Name.IndexOf(","));
                            foreach (var v in mgr.Database.DressModelTemplates.Where(x => x.LabelName == item).ToArray())
                            {
                                var longname = DB.Helpers.ModelsHelper.GenerateLongName(v);
                                Fixer.Log(setPercents, "Меняем полное наименование у модели с " + v.ID + " " + v.FullName + " на " + longname);
                                v.FullName = longname;
                            }
                        }

                        // A null name on another label maps to null, and item.Name is not null on
                        // this branch, so the two never compare equal.
                        var dubles = mgr.Database.LabelNames.Where(x => x.ID != item.ID && (x.Name != null ? x.Name.Trim().ToUpperInvariant() : null) == item.Name.Trim().ToUpperInvariant()).ToArray();
                        if (dubles.Any())
                        {
                            foreach (var v in dubles)
                            {
                                if (removed.Contains(v)) continue;
                                foreach (var i in mgr.Database.DressModelTemplates.Where(x => x.LabelName == v).ToArray())
                                {
                                    // Models are moved to the surviving label before the duplicate
                                    // is deleted, so none is left pointing at a removed record.
                                    i.LabelName = item;
                                }
                                Fixer.Log(setPercents, "Удаляем дубль наименования - " + v.Name);
                                removed.Add(v);
                                mgr.Database.LabelNames.Remove(v);
                            }
                        }
                    }
                }
                mgr.Database.SaveChanges();
            }
        }
    }
}
