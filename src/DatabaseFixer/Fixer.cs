/*
 * Finds every IFixDB implementation exported in the executing assembly through MEF and runs the
 * fixes one after another behind a waiting screen. The same class is also a Ninject module that
 * binds itself. GetFixes and DoFixes both sort the fixes by class name, so AFixBrands runs before
 * AFixCountries, and both run before DFixDressModels. While each fix runs, the screen shows its
 * Description (or its class name) with a percentage and collects any info lines the fix reports. A
 * fix that throws is reported and logged, and the exception is rethrown, so the fixes after it in
 * the loop do not run. Fixes call the static Log helper to report a message without changing the
 * percentage.
 */
using Alnotor.Core;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.Services;
using Ninject.Modules;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;

namespace Alnotor.RFID.KIZ.WPF.DatabaseFixer
{
    public class Fixer : NinjectModule
    {
        /// <summary>
        /// Built from the executing assembly's catalog, so it finds only classes in this assembly
        /// marked [Export(typeof(IFixDB))].
        /// </summary>
        private readonly CompositionContainer _container;

        public Fixer()
        {
            var catalog = new AssemblyCatalog(Assembly.GetExecutingAssembly());
            _container = new CompositionContainer(catalog);
        }
        

        /// <summary>
        /// Sorting by class name sets the run order, so a fix's name prefix decides when it runs.
        /// </summary>
        public IEnumerable<IFixDB> GetFixes()
        {
            return _container.GetExportedValues<IFixDB>().OrderBy(x => x.GetType().Name);
        }

        /// <summary>
        /// A null fixList means all exported fixes are run in name order. A caller can pass a
        /// subset instead, for example items from GetFixes with SelectedItems set. An empty list
        /// shows no waiting screen at all.
        /// </summary>
        public void DoFixes(IEnumerable<IFixDB> fixList = null)
        {
            var fixes = fixList ?? _container.GetExportedValues<IFixDB>().OrderBy(x => x.GetType().Name);
            if (fixes.Any())
            {
                using (var waitingService = new WaitingService())
                {
                    var waitingInfo = "Не прерывайте процесс во избежание повреждения данных!";
                    waitingService.Run("Исправления ошибок БД", waitingInfo, (ws) =>
                                        {
                                            foreach (var item in fixes)
                                            {
                                                try
                                                {
                                                    // Falls back to the class name when the fix has no
                                                    // Description attribute.
                                                    var des = GetDescription(item.GetType());
                                                    var percentPrefix = waitingInfo + Environment.NewLine +
                                                                        (string.IsNullOrEmpty(des) ? item.GetType().Name : des);
                                                    ws.Message = percentPrefix + GetPercentString(0);
                                                    // A percent of 0 or below leaves the progress line
                                                    // unchanged, so Fixer.Log with -1 only appends text.
                                                    // Values above 100 are clamped, so 150 shows as " -
                                                    // 100%".
                                                    item.DoFix((x, s) =>
                                                    {
                                                        if (x > 0)
                                                        {
                                                            ws.Message = percentPrefix + GetPercentString(x > 100 ? 100 : x);
                                                        }
                                                        if (!string.IsNullOrEmpty(s))
                                                        {
                                                            ws.AddInfo(s);
                                                        }
                                                    });
                                                    // Forced to 100% once DoFix returns, even if the fix
                                                    // never reported any progress.
                                                    ws.Message = percentPrefix + GetPercentString(100);
                                                }
                                                catch (Exception ex)
                                                {
                                                    ws.AddInfo("Ошибка при выполнении исправления БД - " + item.GetType().Name + " " + ex.Message);
                                                    KIZApp.Instance.Log.Write("Ошибка при выполнении исправления БД - " + item.GetType().Name, ex);
                                                    // The exception is rethrown after it has been shown
                                                    // and logged, which ends the loop over the remaining
                                                    // fixes.
                                                    throw;
                                                }
                                            }
                                        }, true);
                }
            }
        }

        private string GetPercentString(int percent)
        {
            return " - " + percent + "%";
        }

        /// <summary>
        /// Reads only the first DescriptionAttribute declared directly on the type, because inherit
        /// is false. Returns null when there is none.
        /// </summary>
        static private string GetDescription(Type type)
        {
            DescriptionAttribute[] attributes = (DescriptionAttribute[])type.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes.Length == 0)
                return null;
            return attributes[0].Description;
        }

        public override void Load()
        {
            // Lets Ninject resolve Fixer itself when this module is loaded.
            Bind<Fixer>().ToSelf();
        }

        /// <summary>
        /// The default percent of -1 makes DoFixes' callback skip the progress update and only
        /// append info. The same text also goes to the debug log.
        /// </summary>
        public static void Log(Action<int, string> setPercents, string info, int percent = -1)
        {
            setPercents.Invoke(percent, info);
            KIZApp.Instance.Log.Write(info, LogType.Debug);
        }
    }
}
