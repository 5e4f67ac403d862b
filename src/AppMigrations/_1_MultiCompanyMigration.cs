/*
 * Moves a single-profile installation to the per-profile layout. It runs only when no app
 * instances are registered yet and a settings file sits in the profile folder. In that case it
 * registers a profile named Default and writes the loaded settings back. It then copies the old
 * version-named data folder into the profile folder and deletes the old folder. UpAfterLoading is
 * empty.
 */
using Alnotor.Core;
using Alnotor.Core.Helpers;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace Alnotor.RFID.KIZ.WPF.AppMigrations
{
    public class _1_MultiCompanyMigration : IAppMigration
    {
        public void Up()
        {
            MigrateIfOld();
        }

        private void MigrateIfOld()
        {
            //надо смигрировать из папки с версией в папку профиля
            if (ConfigBase<AppInstances>.Instance.Instances.Count == 0 && File.Exists(Path.Combine(KIZApp.Instance.ProfileFolder, "KIZSettings.json")))
            {
                var oldConfig = new KIZSettings();
                oldConfig.AutoReload = false;
                oldConfig.Init();

                //тут нет тригера сохранящего конфиг в файл.
                //т.к. автосохранение при изменении выключено и Instance возвращает пустой
                //удаляем
                File.Delete(oldConfig.Path);

                KIZApp.Instance.Profile = "Default";
                ConfigBase<AppInstances>.Instance.Instances.Add("Default");
                ConfigBase<AppInstances>.Instance.Save();

                // The settings loaded above stay in memory after their file is deleted, and are
                // written back only after Profile and the instance list have been updated.
                oldConfig.Save();

                MigrateFromPath(Path.Combine(KIZApp.Instance.AppDataFolder, KIZApp.Instance.Version), KIZApp.Instance.ProfileFolder);
                // Errors while deleting the old folder are ignored, because the data has already
                // been copied.
                try
                {
                    Directory.Delete(Path.Combine(KIZApp.Instance.AppDataFolder, KIZApp.Instance.Version), true);
                }
                catch { }
            }
        }

        /// <summary>
        /// Copies files and then subfolders recursively, and returns without doing anything when
        /// the source folder is absent. CopyTo with overwrite false throws when the target file
        /// already exists. Nothing here catches that exception, so it leaves MigrateIfOld before
        /// the old folder is deleted.
        /// </summary>
        private void MigrateFromPath(string oldpath, string newPath)
        {
            if (!Directory.Exists(oldpath))
                return;

            DirectoryInfo oldDirInfo = new DirectoryInfo(oldpath);

            DirectoryInfo[] dirs = oldDirInfo.GetDirectories();
            if (!Directory.Exists(newPath))
            {
                // Only a newly created target folder gets IOHelper.GrantAccess; a folder that
                // already exists is left as it is.
                Directory.CreateDirectory(newPath);
                IOHelper.GrantAccess(newPath);
            }

            foreach (var file in oldDirInfo.GetFiles())
            {
                string temppath = Path.Combine(newPath, file.Name);
                file.CopyTo(temppath, false);
            }

            foreach (var subdir in dirs)
            {
                string temppath = Path.Combine(newPath, subdir.Name);
                MigrateFromPath(subdir.FullName, temppath);
            }
        }

        public void UpAfterLoading()
        {
        }
    }
}
