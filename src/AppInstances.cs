using System.Collections.Generic;
using System.Data.Entity;
using System.ComponentModel.Design;
using System.ComponentModel.DataAnnotations;
using Alnotor.Core;

namespace Alnotor.RFID.KIZ.WPF
{
    public class AppInstances : ConfigBase<AppInstances>
    {
        public AppInstances()
        {
            // Starts empty so a missing settings file still yields a usable list.
            Instances = new List<string>();
            // Automatic reloading is switched off for this list.
            AutoReload = false;
        }

        public override string AppName
        {
            get { return ""; }
        }

        public List<string> Instances { get; set; }

        /// <summary>
        /// The file sits in the app data folder, named SettingsFileName plus ".json".
        /// </summary>
        public override string Path { get { return System.IO.Path.Combine(KIZApp.Instance.AppDataFolder, SettingsFileName + ".json"); } }
    }
}
