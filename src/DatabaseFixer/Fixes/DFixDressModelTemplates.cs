/*
 * Merges dress model templates that equal another template on main fur, hood, brand, collar,
 * country, declaration, full name, label name, manufacturer, model name and sleeve type. For each
 * template in the working set, every match hands its instances and additional furs to it and is
 * then deleted through DressModelTemplateManager.RemoveTemplate. A removed list stops a deleted
 * template from being merged again, and one SaveChanges ends the run.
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
    [Description("Исправление дублей моделей")]
    [Export(typeof(IFixDB))]
    public class DFixDressModelTemplates : IFixDB
    {
        IDatabaseManagerFactory _manager;

        public DFixDressModelTemplates()
        {
            _manager = Ninject.ResolutionExtensions.Get<IDatabaseManagerFactory>(Alnotor.RFID.KIZ.WPF.ViewModel.ViewModelLocator.Instance);
        }

        public IEnumerable<object> Items
        {
            get
            {
                return _manager.Database.DressModelTemplates.OfType<object>();
            }
        }

        public IEnumerable<object> SelectedItems { get; set; }

        public void DoFix(Action<int, string> setPercents)
        {
            // A null SelectedItems means every template; a non-null but empty selection does
            // nothing and saves nothing.
            var toClear = (SelectedItems == null ? Items : SelectedItems).OfType<DB.DressModelTemplate>().ToArray();
            if (toClear.Any())
            {
                var any = toClear.Count();
                var counter = 0;

                var removed = new List<Object>();
                foreach (var item in toClear)
                {
                    counter++;
                    setPercents(Convert.ToInt32((counter * 100) / any), "");
                    if (removed.Contains(item)) continue;
                    // OtherFurs is not part of the match, so the additional furs of each duplicate
                    // are combined into the kept template below.
                    var dubles = _manager.Database.DressModelTemplates.Where(
                        x =>
                        x.ID != item.ID &&
                        x.MainFur == item.MainFur &&
                        x.HasHood == item.HasHood &&
                        x.BrandName == item.BrandName &&
                        x.CollarType == item.CollarType &&
                        x.Country == item.Country &&
                        x.Declaration == item.Declaration &&
                        x.FullName == item.FullName &&
                        x.LabelName == item.LabelName &&
                        x.Manufacturer == item.Manufacturer &&
                        x.ModelName == item.ModelName &&
                        x.SleeveType == item.SleeveType
                        ).ToArray();
                    if (dubles.Any())
                    {
                        Fixer.Log(setPercents, string.Format("Найдены дубли для модели({0}) - {1} {2} {3}", dubles.Length.ToString(), item.ID, item.ModelName, item.FullName));
                        foreach (var i in dubles)
                        {
                            if (!removed.Contains(i))
                            {
                                // Each instance is added to the kept template's collection and its
                                // back-reference is set to that template, so both sides agree.
                                foreach (var m in i.DressModelInstants)
                                {
                                    item.DressModelInstants.Add(m);
                                    m.DressModelTemplate = item;
                                }
                                Fixer.Log(setPercents, "Переносим изделия из дубля и удаляем " + i.ID + " " + i.ModelName + " " + i.FullName);
                                foreach (var f in i.OtherFurs)
                                {
                                    if (!item.OtherFurs.Contains(f))
                                    {
                                        item.OtherFurs.Add(f);
                                    }
                                }
                                // Marked before removal because toClear still holds the duplicate,
                                // and its outer iteration must be skipped.
                                removed.Add(i);
                                _manager.DressModelTemplateManager.RemoveTemplate(i);
                            }
                        }
                    }
                }
                _manager.Database.SaveChanges();
            }
        }
    }
}
