/*
 * Splits fur types whose name combines several furs joined by '+', ',' or ';' into one record per
 * fur, then merges fur types that share a trimmed, case-insensitive name. DoFix works on a
 * snapshot with default types first, logging through Fixer.Log and reporting progress per record.
 * Dress model templates that point at a split or duplicate record are moved to the records that
 * remain. A shared removed list keeps deleted records from being handled twice, and SaveChanges
 * runs once after the whole pass.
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
    [Description("Исправление видов меха")]
    [Export(typeof(IFixDB))]
    public class AFixFurTypes : IFixDB
    {
        /// <summary>
        /// Resolved through Ninject, with ViewModelLocator.Instance as the resolution root; only
        /// Items reads it.
        /// </summary>
        IDatabaseManagerFactory _manager;

        public AFixFurTypes()
        {
            _manager = Ninject.ResolutionExtensions.Get<IDatabaseManagerFactory>(Alnotor.RFID.KIZ.WPF.ViewModel.ViewModelLocator.Instance);
        }

        public IEnumerable<object> Items
        {
            get
            {
                return _manager.Database.FurTypes.OfType<object>();
            }
        }

        public IEnumerable<object> SelectedItems { get; set; }

        public void DoFix(Action<int, string> setPercents)
        {
            var mgr = Ninject.ResolutionExtensions.Get<IDatabaseManagerFactory>(Alnotor.RFID.KIZ.WPF.ViewModel.ViewModelLocator.Instance);
            // OrderBy on !IsDefault puts default types (false) first, so they survive a merge. For
            // a default "Норка" and a non-default " норка", the default one is visited first and
            // absorbs the other.
            var toClear = mgr.Database.FurTypes.OrderBy(x => !x.IsDefault);
            var removed = new List<Object>();
            if (toClear.Any())
            {
                // Integer percent of the records visited so far: with 3 types, progress goes 33,
                // 66, 100.
                var any = toClear.Count();
                var counter = 0;
                // The snapshot lets FurTypes be changed inside the loop; records deleted earlier
                // in this pass still show up here and are skipped through removed.
                foreach (var item in toClear.ToArray())
                {
                    counter++;
                    setPercents(Convert.ToInt32((counter * 100) / any), "");
                    if (removed.Contains(item)) continue;
                    var arr = (item.Name ?? "").Split(new[] { '+', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                    // The comma check also catches a name such as "Норка,", which splits into a
                    // single piece but is still replaced by a clean record named "Норка".
                    if (arr.Length > 1 || (item.Name ?? "").Contains(","))
                    {
                        Fixer.Log(setPercents, "Разбиваем вид меха - " + item.ID + " " + item.Name);
                        // Collected before any change, while the composite record is still linked
                        // as a main or additional fur.
                        var models = mgr.Database.DressModelTemplates.Where(x => x.MainFur == item || x.OtherFurs.Any(n => n == item)).ToArray();
                        DB.FurType first = null;
                        foreach (var element in arr)
                        {
                            if (element != null && !string.IsNullOrEmpty(element.Trim()))
                            {
                                // Lookup ignores case and outer spaces; it searches the loaded
                                // types, so types added in this run are found and removed ones are not.
                                var found = mgr.Database.FurTypes.FirstOrDefault(x => ((x.Name ?? "").Trim().ToUpperInvariant() == element.Trim().ToUpperInvariant()));
                                if (found == null)
                                {
                                    Fixer.Log(setPercents, "Вид меха не найден, просим пользователя поддвердить/изменить TNVED - " + element.Trim() + " TNVED-" + item.TNVED);
                                    // Create on the AddFurType view model is tried first; if it
                                    // returns null, a record is built from the trimmed piece and
                                    // the composite's TNVED.
                                    var vm = ViewModel.ViewModelLocator.Instance.AddFurType;
                                    vm.Name = element.Trim();
                                    vm.TNVED = item.TNVED;
                                    found = vm.Create();
                                    if (found == null)
                                    {
                                        Fixer.Log(setPercents, "Пользователь отказался редактировать, создаем то что есть - " + element.Trim() + " TNVED-" + item.TNVED);
                                        found = new DB.FurType(element.Trim(), item.TNVED);
                                    }
                                    mgr.Database.FurTypes.Add(found);
                                }

                                bool main = false;
                                if (first == null)
                                {
                                    //Ставим как основной для первой модели, если ещё не было
                                    first = found;
                                    main = true;
                                }

                                //Замещаем его во всех моделях, где он был
                                foreach (var model in models)
                                {
                                    // Only the first piece takes over MainFur, and only in models
                                    // where the composite was the main fur; every other piece is
                                    // added to OtherFurs unless it is already there. A model whose
                                    // main fur is "Норка+Лиса" ends with main fur Норка and gets
                                    // Лиса among its additional furs.
                                    if (main && model.MainFur == item)
                                    {
                                        Fixer.Log(setPercents, "Проставляем основной вид меха для модели - " + model.ID);
                                        //Если встретили основной мех, заменяем его
                                        model.MainFur = found;
                                    }
                                    else
                                    {
                                        //Иначе добавляем к остальным.
                                        if (!model.OtherFurs.Any(x => x == found))
                                        {
                                            Fixer.Log(setPercents, "Проставляем дополнительный вид меха для модели - " + model.ID);
                                            model.OtherFurs.Add(found);
                                        }
                                    }
                                }
                            }
                        }
                        removed.Add(item);
                        // With a null name the deleted record compares as an empty string, and
                        // empty pieces are skipped, so later name lookups never match it.
                        item.Name = null;
                        mgr.Database.FurTypes.Remove(item);
                    }
                    else
                    {
                        // Same-name records other than this one; this record is kept and each
                        // match that was not already removed is merged into it.
                        var dubles = mgr.Database.FurTypes.Where(x => x.ID != item.ID && (x.Name ?? "").Trim().ToUpperInvariant() == (item.Name ?? "").Trim().ToUpperInvariant()).ToArray();
                        for (int i = 0; i < dubles.Length; i++)
                        {
                            var element = dubles[i];
                            if (!removed.Contains(element))
                            {
                                foreach (var model in mgr.Database.DressModelTemplates.Where(x => x.MainFur?.ID == element?.ID || x.OtherFurs.Any(n => n?.ID == element?.ID)).ToArray())
                                {
                                    if (model.MainFur == element)
                                    {
                                        model.MainFur = item;
                                    }
                                    else
                                    {
                                        if (!model.OtherFurs.Any(x => x.ID == item.ID)) { model.OtherFurs.Add(item); }
                                        model.OtherFurs.Remove(element);
                                    }
                                }
                                Fixer.Log(setPercents, "Удаляем дубль вида меха - " + element.ID + " " + element.Name);
                                removed.Add(element);
                                element.Name = null;
                                if (element.TNVED != null)
                                    element.TNVED.FurTypes.Remove(element);
                                element.TNVED = null;
                                mgr.Database.FurTypes.Remove(element);
                            }
                        }
                    }
                }
                // No save is made when there are no fur types.
                mgr.Database.SaveChanges();
            }
        }
    }
}
