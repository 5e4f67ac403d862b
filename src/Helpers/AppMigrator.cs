/*
 * Finds the types in this assembly that implement IAppMigration and are not yet in the applied
 * history, and runs them in order of type name. Up runs before the app loads and UpAfterLoading
 * after it. Only the after-loading pass records a migration as applied.
 */
using Alnotor.Core;
using Alnotor.RFID.KIZ.WPF.AppMigrations;
using System;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Alnotor.RFID.KIZ.WPF.Helpers
{
    public static class AppMigrator
    {
        /// <summary>
        /// Holds the name of a migration whose Up threw. The after-loading pass stops when it
        /// reaches that migration, so neither it nor any later migration is marked applied in that
        /// session.
        /// </summary>
        private static string failedBeforeLoading;

        public static void DoBeforeLoading()
        {
            Do(x =>
            {
                x.Up();
            }, false);
        }

        public static void DoAfterLoading()
        {
            Do(x =>
            {
                x.UpAfterLoading();
            }, true);
        }

        private static void Do(Action<IAppMigration> doAction, bool setDone)
        {
            Type IAppMigrationType = typeof(IAppMigration);

            // String order of the names sets the run order, so _0_ runs before _1_ and _2_, and
            // _10_ would sort before _2_.
            var migrations = Assembly.GetExecutingAssembly().GetTypes().Where(p => IAppMigrationType.IsAssignableFrom(p) && p != IAppMigrationType).
            Where(x => !ConfigBase<AppMigrationHistory>.Instance.WasApplyed.Contains(x.Name)).OrderBy(x => x.Name).ToList();

            if (migrations.Count == 0)
                return;

            foreach (var migration in migrations)
            {
                if (setDone && migration.Name == failedBeforeLoading)
                    return;

                IAppMigration newMigration = Activator.CreateInstance(migration) as IAppMigration;

                try
                {
                    // On a first run the action is skipped, yet the after-loading pass still
                    // records the migration, so a fresh install never runs the migrations that
                    // already exist.
                    if (!KIZApp.Instance.FirstTimeRunning)
                    {
                        doAction.Invoke(newMigration);
                    }
                    if (setDone)
                    {
                        ConfigBase<AppMigrationHistory>.Instance.SetAppledMigration(newMigration);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception ends the whole pass after logging and a message box; the
                    // remaining migrations are tried again on the next start.
                    if (!setDone)
                        failedBeforeLoading = migration.Name;
                    string str = "Ошибка при миграции приложения [" + migration.Name + "]";
                    KIZApp.Instance.Log.Write(str, ex);
                    System.Windows.MessageBox.Show(str + " : " + ex.Message);
                    return;
                }
            }
        }
    }
}
