/*
 * Acts as the application object: its constructor routes WPF dispatcher exceptions and the
 * certificate-selection event to handlers, starts the log and points user-defined label templates
 * at LabelsModFolder. The Profile value chosen at runtime drives every per-profile path, because
 * ProfileFolder combines AppDataFolder with Profile, and the database, backup, exchange and
 * export-template folders sit beneath it. Most folder getters create their directory each time
 * they are read, so asking for a path also touches the disk. OnStartup should run after Profile is
 * final, because it records DatabaseFolder only once. Unhandled errors from either the dispatcher
 * or the app domain end in a crash report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Alnotor.Core;
using Alnotor.Reporting;
using Alnotor.RFID.KIZ.IO.Helpers;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.Services;

namespace Alnotor.RFID.KIZ.WPF
{
    /// <summary>
    /// Application class for the RFID.KIZ
    /// </summary>
    public class KIZApp : ApplicationBase<KIZApp>
    {
        /// <summary>
        /// Filled lazily by CurrentVersion and null until the first read.
        /// </summary>
        private Version _currentVersion;        
        /// <summary>
        /// Empty until set, and Path.Combine with an empty second part returns the first, so
        /// ProfileFolder is then AppDataFolder itself.
        /// </summary>
        private string _profile = "";

        public KIZApp()
            : base()
        {
            // The handler marks these exceptions as handled, so UI-thread errors are reported
            // without closing the application.
            App.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
            CertificateHelper.CertificateSelected += CertificateHelper_CertificateSelected;

            Alnotor.Log.Initialize(LogFile, false, "All", false);
            FlowDocumentReportTemplateDescriptor.UserDefinedTemplateFolder = LabelsModFolder;
        }

        public string Profile
        {
            get => _profile;
            // A null value makes Path.Combine throw ArgumentNullException in ProfileFolder and in
            // every folder built on it.
            set => _profile = value;
        }

        /// <summary>
        /// The comparison ignores case, so "DEFAULT" and "default" both match, while the initial
        /// empty profile does not.
        /// </summary>
        public bool IsDefaultProfile => string.Compare(Profile, "Default", true) == 0;

        public override string AppName => "RFID.KIZ";

        public override string Version => "V0.1";


        public Version CurrentVersion
        {
            get
            {
                // The result is cached, including the fallback, so the file version is read at
                // most once.
                if (_currentVersion == null)
                {
                    try
                    {
                        _currentVersion = new Version(Alnotor.Common.AssemblyFileInfo.GetFileVersion(GetType().Assembly));
                    }
                    catch
                    {
                        _currentVersion = new Version(0, 0, 0, 0);
                    }
                }
                return _currentVersion;
            }
        }

        public string Title
        {
            get
            {
                // получаем текущую сборку
                var myAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                // извлекаем произвольные атрибуты из сборки
                var attributes = myAssembly.GetCustomAttributes(typeof(System.Reflection.AssemblyTitleAttribute), false);
                // проверяем, есть ли хоть один атрибут выбранного типа
                if (attributes.Length > 0)
                {
                    // если есть, то ставим в соответствие первому атрибуту
                    System.Reflection.AssemblyTitleAttribute titleAttribute = (System.Reflection.AssemblyTitleAttribute)attributes[0];
                    // проверяем, есть ли название сборки
                    if (titleAttribute.Title != "")
                    {
                        // если название сборки указано возвращаем его
                        return titleAttribute.Title;
                    }
                }
                // если название сборки не указано, то возвращаем пустую строку
                return "";
            }
        }

        /// <summary>
        /// The timestamp comes from the assembly that defines WSD_THIS_DEVICE_METADATA, and it is
        /// recomputed on every read.
        /// </summary>
        public DateTime BuildDate => typeof(WSD_THIS_DEVICE_METADATA).Assembly.RetrieveAssemblyTimestamp();

        public string Copyright
        {
            get
            {
                // получаем текущую сборку
                var myAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                // извлекаем произвольные атрибуты из сборки
                var attributes = myAssembly.GetCustomAttributes(typeof(System.Reflection.AssemblyCopyrightAttribute), false);
                // проверяем, есть ли хоть один атрибут выбранного типа
                if (attributes.Length > 0)
                {
                    // если есть, то ставим в соответствие первому атрибуту
                    System.Reflection.AssemblyCopyrightAttribute titleAttribute = (System.Reflection.AssemblyCopyrightAttribute)attributes[0];
                    // возвращаем сведения об авторских правах
                    return titleAttribute.Copyright;
                }
                // если атрибут не найден, то возвращаем пустую строку
                return "";
            }
        }

        public static void OnStartup()
        {
            // ADO.NET substitutes this value for |DataDirectory| in connection strings. Reading
            // DatabaseFolder here also creates the folder. A later change to Profile does not
            // update this setting.
            AppDomain.CurrentDomain.SetData("DataDirectory", Instance.DatabaseFolder);
        }

        #region folder pathes

        public string DatabaseFolder
        {
            get
            {
                string databaseFolder = Path.Combine(ProfileFolder, "Database");
                CreateDirectoryIfNotExist(databaseFolder);
                return databaseFolder;
            }
        }

        public string ProfileFolder
        {
            get
            {
                return Path.Combine(AppDataFolder, Profile);
            }
        }

        /// <summary>
        /// Built from AppDataFolder rather than ProfileFolder, so every profile writes its logs to
        /// the same folder.
        /// </summary>
        public override string LogsFolder
        {
            get
            {
                string logsFolder = Path.Combine(AppDataFolder, "Logs");
                CreateDirectoryIfNotExist(logsFolder);
                return logsFolder;
            }
        }

        public string DatabaseFile
        {
            get
            {
                // Resolved through Instance rather than this object, so the path follows the
                // Profile of the shared instance.
                return Path.Combine(Instance.DatabaseFolder, "Database.sdf");
            }
        }

        public string LogTrackerDatabaseFile
        {
            get
            {
                // Reading LogsFolder creates the folder, but the file itself is not created here.
                return Path.Combine(LogsFolder, "LogTracker.sdf");
            }
        }

        public string BackupFolder
        {
            get
            {
                string backupFolder = Path.Combine(ProfileFolder, "Backup");
                CreateDirectoryIfNotExist(backupFolder);
                return backupFolder;
            }
        }

        public string GS1ExchangeFolder
        {
            get
            {
                string exchangeFolder = Path.Combine(ProfileFolder, "GS1Exchange");
                CreateDirectoryIfNotExist(exchangeFolder);
                return exchangeFolder;
            }
        }

        public string GISMExchangeFolder
        {
            get
            {
                string exchangeFolder = Path.Combine(ProfileFolder, "GISMExchange");
                CreateDirectoryIfNotExist(exchangeFolder);
                return exchangeFolder;
            }
        }

        public string GISMQueryFolder
        {
            get
            {
                // Reading this creates both GISMExchange and Query, for example
                // AppDataFolder\Default\GISMExchange\Query when Profile is "Default".
                string queryFolder = Path.Combine(GISMExchangeFolder, "Query");
                CreateDirectoryIfNotExist(queryFolder);
                return queryFolder;
            }
        }

        public string ExportTemplatesFolder
        {
            get
            {
                string exportFolder = Path.Combine(ProfileFolder, "ExportTemplates");
                CreateDirectoryIfNotExist(exportFolder);
                return exportFolder;
            }
        }

        public string PathToExport
        {
            get
            {
                // Taken from KIZSettings rather than from ProfileFolder.
                string pathToExport = ConfigBase<KIZSettings>.Instance.PathToExport;
                try
                {
                    CreateDirectoryIfNotExist(pathToExport);
                }
                catch (Exception ex)
                {
                    Log.Write("PathToExport : Creating", ex);
                }
                return pathToExport;
            }
        }

        public string PathToReports
        {
            get
            {
                // For example, "D:\Export" gives "D:\Export\Reports". An empty setting gives the
                // relative "Reports", which is resolved against the current directory.
                string pathToReports = Path.Combine(PathToExport, "Reports");
                try
                {
                    CreateDirectoryIfNotExist(pathToReports);
                }
                catch (Exception ex)
                {
                    Log.Write("PathToExport : Creating", ex);
                }
                return pathToReports;
            }
        }

        public string ImagesFolder
        {
            get
            {
                // Sits under the database folder, so it changes with the profile, and reading it
                // also creates the database folder.
                string imagesFolder = Path.Combine(DatabaseFolder, "Images");
                CreateDirectoryIfNotExist(imagesFolder);
                return imagesFolder;
            }
        }

        public bool FirstTimeRunning { get; internal set; }


        #endregion

        public List<FlowDocumentReportTemplateDescriptor> ScanForTemplates(string p = null)
        {
            var result = new List<FlowDocumentReportTemplateDescriptor>();

            string searchFolder = p;

            // A relative argument is ignored rather than resolved, and the scan starts from
            // LabelsFolder instead.
            if (string.IsNullOrEmpty(searchFolder) || (!Path.IsPathRooted(searchFolder)))
                searchFolder = LabelsFolder;

            // Recursion runs before this folder's files are added, so templates from subfolders
            // come first in the list. An exception from a missing search folder is not caught.
            foreach (string dir in Directory.GetDirectories(searchFolder))
                result.AddRange(ScanForTemplates(dir));

            foreach (string file in Directory.GetFiles(searchFolder, "*.xaml"))
            {
                try
                {
                    // A file that the descriptor constructor rejects is skipped silently, so one
                    // bad template does not stop the scan.
                    result.Add(new FlowDocumentReportTemplateDescriptor(file));
                }
                catch
                {
                }
            }

            return result;
        }

        protected override void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The splash screen is closed before the base handler runs and before the crash report
            // is sent.
            App.CloseSplash(true);
            base.CurrentDomain_UnhandledException(sender, e);
            CrashReporterService.ReportCrash(e.ExceptionObject as Exception);
        }

        private void Current_DispatcherUnhandledException(object sender,
            System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            Log.Write("DispatcherUnhandledException", e.Exception);
            CrashReporterService.ReportCrash(e.Exception);
            // Marking the exception as handled stops WPF from ending the application after the
            // report.
            e.Handled = true;
        }

        private void CertificateHelper_CertificateSelected(object sender, CertificateEventArgs e)
        {
            if (e.Ok)
            {
                // Returning here means the prompt below appears only when the selection did not
                // succeed.
                ThumbprintHelper.TestSaveThumbprint(e.Thumbprint);
                return;
            }
            // The Russian prompt asks whether to turn off automatic exchange with the Marking
            // system, because no certificate was chosen or found.
            GismAutoExchangeHelper.TryOffAutoExchange("Не выбран или не найден сертификат для доступа в систему Маркировка. Отключить автоматический обмен с системой Маркировка?");
        }
    }
}
