/*
 * Stand-in for the app-instance manager of the data-collection terminal platform. Here an app
 * instance (a terminal database) is a folder under the base folder: the folder named by the
 * environment variable WAREHOUSE_APPS_DIR, else %ProgramData%\Alnotor\Warehouse. The folder name is
 * the instance's Id and its full path the connection string; StorageConnector keeps the instance's
 * products and documents in it.
 */
using System;
using System.IO;
using System.Linq;
using Alnotor.Collections;

namespace Alnotor.Infrastructure
{
    public class AppsManager
    {
        /// <summary>
        /// The folder that holds one folder per app instance.
        /// </summary>
        public static string BaseFolder
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("WAREHOUSE_APPS_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Alnotor", "Warehouse");
                return dir;
            }
        }

        /// <summary>
        /// The app instances in the base folder, by name; none when the folder does not exist. The
        /// folder is read on every call, so <paramref name="refresh"/> changes nothing here.
        /// </summary>
        public AppInstanceCollection GetAppInstances(bool refresh)
        {
            var instances = new AppInstanceCollection();
            if (Directory.Exists(BaseFolder))
            {
                foreach (var dir in Directory.GetDirectories(BaseFolder).OrderBy(x => x, StringComparer.OrdinalIgnoreCase))
                    instances.Add(new AppInstance(Path.GetFileName(dir), dir));
            }
            return instances;
        }
    }

    /// <summary>
    /// One terminal database.
    /// </summary>
    public class AppInstance
    {
        public AppInstance(string id, string connectionString)
        {
            Id = id;
            ConnectionString = connectionString;
        }

        public string Id { get; }

        /// <summary>
        /// The instance's folder.
        /// </summary>
        public string ConnectionString { get; }
    }
}
