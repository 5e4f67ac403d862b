using System;
using System.Diagnostics;
using System.IO;

namespace Alnotor.Core
{
    /// <summary>
    /// Объект приложения: его папки в данных пользователя, журнал и обработка необработанных
    /// исключений. Экземпляр один: <see cref="SingletonBase{T}.Instance"/>.
    /// </summary>
    public abstract class ApplicationBase<T> : SingletonBase<T> where T : ApplicationBase<T>
    {
        ILog _log;

        protected ApplicationBase()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        /// <summary>
        /// Имя приложения; по нему называется папка в данных пользователя.
        /// </summary>
        public abstract string AppName { get; }

        public virtual string Version => GetType().Assembly.GetName().Version.ToString();

        /// <summary>
        /// %APPDATA%\AppName; создаётся при чтении.
        /// </summary>
        public string AppDataFolder
        {
            get
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppName);
                CreateDirectoryIfNotExist(folder);
                return folder;
            }
        }

        /// <summary>
        /// Папка журналов своя у каждой версии: AppDataFolder\Version\Logs.
        /// </summary>
        public virtual string LogsFolder
        {
            get
            {
                string folder = Path.Combine(AppDataFolder, Version, "Logs");
                CreateDirectoryIfNotExist(folder);
                return folder;
            }
        }

        public string LogFile => Path.Combine(LogsFolder, AppName + ".log");

        /// <summary>
        /// Шаблоны этикеток, поставляемые с программой: папка Labels рядом с программой.
        /// </summary>
        public string LabelsFolder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Labels");

        /// <summary>
        /// Шаблоны этикеток, изменённые пользователем: AppDataFolder\LabelsMod.
        /// </summary>
        public string LabelsModFolder
        {
            get
            {
                string folder = Path.Combine(AppDataFolder, "LabelsMod");
                CreateDirectoryIfNotExist(folder);
                return folder;
            }
        }

        /// <summary>
        /// Журнал в <see cref="LogFile"/>.
        /// </summary>
        public ILog Log => _log ?? (_log = new FileLog(LogFile));

        /// <summary>
        /// Страница поддержки, которую открывает <see cref="UriReferenceToSupport"/>.
        /// </summary>
        protected virtual string SupportUri => "https://support.example/" + AppName;

        /// <summary>
        /// Открывает страницу поддержки в браузере.
        /// </summary>
        public void UriReferenceToSupport()
        {
            Process.Start(SupportUri);
        }

        protected void CreateDirectoryIfNotExist(string path)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Записывает необработанное исключение в журнал.
        /// </summary>
        protected virtual void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Log.Write("Необработанное исключение" + (e.IsTerminating ? " (программа будет закрыта)" : ""),
                e.ExceptionObject as Exception);
        }
    }
}
