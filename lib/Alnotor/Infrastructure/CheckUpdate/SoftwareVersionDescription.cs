using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Serialization;

namespace Alnotor.Infrastructure.CheckUpdate
{
    /// <summary>
    /// Описание версии программы, выложенной для обновления. Адрес проверки обновлений отдаёт его
    /// в XML: &lt;SoftwareVersionDescription&gt; с элементами Version, ReleaseDate, Description и
    /// DownloadUrl.
    /// </summary>
    public class SoftwareVersionDescription
    {
        public string Version { get; set; }

        public DateTime? ReleaseDate { get; set; }

        /// <summary>
        /// Что нового в версии.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Откуда скачать установщик.
        /// </summary>
        public string DownloadUrl { get; set; }

        /// <summary>
        /// Читает описание по адресу проверки обновлений (из настроек программы).
        /// </summary>
        /// <exception cref="WebException">адрес недоступен</exception>
        public static SoftwareVersionDescription Load(string url)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            using (var reader = new StringReader(client.DownloadString(url)))
                return (SoftwareVersionDescription)new XmlSerializer(typeof(SoftwareVersionDescription)).Deserialize(reader);
        }

        /// <summary>
        /// Новее ли эта версия, чем current.
        /// </summary>
        public bool IsNewerThan(Version current) => System.Version.TryParse(Version, out var version) && version > current;

        public override string ToString()
        {
            string date = ReleaseDate.HasValue ? " от " + ReleaseDate.Value.ToShortDateString() : "";
            return $"Версия {Version}{date}{Environment.NewLine}{Description}";
        }
    }
}
