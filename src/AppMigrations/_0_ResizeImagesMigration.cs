/*
 * Recompresses each file directly inside any folder named Images under the application data
 * folder, writing the result back over the source file. A waiting dialog stays open while it runs.
 * UpAfterLoading does nothing.
 */
using Alnotor.Core;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.Properties;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.ViewModel;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Printing;
using System;
using System.IO;

namespace Alnotor.RFID.KIZ.WPF.AppMigrations
{
    public class _0_ResizeImagesMigration : IAppMigration
    {
        public void Up()
        {
            using (var ws = new WaitingService())
            {
                ws.Run("Миграция приложения", "Идёт миграция приложения." + Environment.NewLine + $"Не прерывайте процесс во избежание повреждения данных!", (x) =>
                {
                    // The pattern matches folder names at any depth, so nested Images folders are
                    // also visited; GetFiles below is not recursive, so files in other subfolders
                    // are skipped.
                    var dirs = Directory.GetDirectories(KIZApp.Instance.AppDataFolder, "Images", SearchOption.AllDirectories);
                    foreach (var dir in dirs)
                    {
                        var files = Directory.GetFiles(dir);
                        foreach (var file in files)
                        {
                            // A failure on one file is logged and the loop moves on to the next
                            // file.
                            try
                            {
                                ImageHelper.ResizeAndCopyImage(file, file);
                            }
                            catch (Exception ex)
                            {
                                KIZApp.Instance.Log.Write($"Ошибка при пережатии изображения {file}", ex);
                            }
                        }
                    }
                }, true);
            }
        }

        public void UpAfterLoading()
        {
        }
    }
}
