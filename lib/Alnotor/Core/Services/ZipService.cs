/*
 * Packs the given files into a new zip archive, one entry per file named by its file name alone,
 * overwriting any existing archive at that path.
 */
using System.IO;
using System.IO.Compression;

namespace Alnotor.Core.Services
{
    public class ZipService : IZipService
    {
        public void ToZip(string zipFileName, string[] files)
        {
            using (var zip = new ZipArchive(new FileStream(zipFileName, FileMode.Create), ZipArchiveMode.Create))
            {
                // Files with the same name in different folders all become entries under that one
                // name.
                foreach (string file in files)
                {
                    // Файл базы и журнал могут быть открыты программой: читаем, не мешая записи.
                    using (var source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var target = zip.CreateEntry(Path.GetFileName(file)).Open())
                    {
                        source.CopyTo(target);
                    }
                }
            }
        }
    }
}
