using System;
using System.IO;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;

namespace Alnotor.Core
{
    /// <summary>
    /// Настройки, хранимые в JSON-файле <see cref="Path"/>. Путь выбирает производный класс.
    /// <see cref="Instance"/> - общий экземпляр, загруженный из файла; с <see cref="AutoReload"/>
    /// он загружается заново, когда файл изменился или <see cref="Path"/> указывает на другой файл.
    /// Отдельные экземпляры (new) читают файл в <see cref="Init"/> и пишут в <see cref="Save"/>.
    /// </summary>
    public abstract class ConfigBase<T> where T : ConfigBase<T>, new()
    {
        static readonly object Sync = new object();
        static T _instance;

        static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            // Списки и словари из конструктора заменяются прочитанными, а не дополняются.
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Formatting = Formatting.Indented,
        };

        string _loadedPath;
        DateTime _loadedWriteTime;

        public static T Instance
        {
            get
            {
                lock (Sync)
                {
                    if (_instance == null || (_instance.AutoReload && _instance.IsChangedOnDisk()))
                    {
                        var config = new T();
                        config.Init();
                        _instance = config;
                    }
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Перечитывать общий экземпляр при изменении файла. По умолчанию включено.
        /// </summary>
        [JsonIgnore]
        public bool AutoReload { get; set; } = true;

        /// <summary>
        /// Имя приложения, в папке которого лежит файл; по умолчанию имя запущенной программы.
        /// </summary>
        [JsonIgnore]
        public virtual string AppName => (Assembly.GetEntryAssembly() ?? typeof(T).Assembly).GetName().Name;

        [JsonIgnore]
        public virtual string SettingsFileName => GetType().Name;

        /// <summary>
        /// Файл настроек; по умолчанию %APPDATA%\AppName\SettingsFileName.json.
        /// </summary>
        [JsonIgnore]
        public virtual string Path => System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppName, SettingsFileName + ".json");

        /// <summary>
        /// Читает настройки из файла; если файла нет, остаются значения из конструктора.
        /// </summary>
        public void Init()
        {
            string path = Path;
            if (File.Exists(path))
                JsonConvert.PopulateObject(File.ReadAllText(path, Encoding.UTF8), this, JsonSettings);
            Remember(path);
        }

        public void Save()
        {
            string path = Path;
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(this, JsonSettings), new UTF8Encoding(false));
            Remember(path);
        }

        void Remember(string path)
        {
            _loadedPath = path;
            _loadedWriteTime = WriteTime(path);
        }

        bool IsChangedOnDisk()
        {
            string path = Path;
            return path != _loadedPath || WriteTime(path) != _loadedWriteTime;
        }

        static DateTime WriteTime(string path) => File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
    }

    /// <summary>
    /// Настройки приложения TApp: файл лежит в его папке данных.
    /// </summary>
    public abstract class ConfigBase<T, TApp> : ConfigBase<T>
        where T : ConfigBase<T, TApp>, new()
        where TApp : ApplicationBase<TApp>
    {
        public override string AppName => SingletonBase<TApp>.Instance.AppName;

        public override string Path => System.IO.Path.Combine(SingletonBase<TApp>.Instance.AppDataFolder, SettingsFileName + ".json");
    }
}
