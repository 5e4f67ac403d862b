/*
 * Stand-in for the update server, under http://127.0.0.1:<port>/update/. It serves what its folder
 * (update/ in the data folder) holds: the installation package (the one file that is not
 * description.txt, e.g. KIZ.Desktop.msi) and its description, built from description.txt (first
 * line the version, the rest the text of the changes) and the package's date:
 *
 *   GET version.xml   <SoftwareVersionDescription><Version/><ReleaseDate/><Description/><DownloadUrl/></SoftwareVersionDescription>
 *   GET <file>        the package, with Content-Length (the download shows progress)
 *
 * With no package in the folder both answer 404: there is no update.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Hosts
{
    internal class UpdateHost
    {
        private const string DescriptionFile = "description.txt";

        private readonly string _folder;

        public UpdateHost(string folder)
        {
            _folder = folder;
            Directory.CreateDirectory(folder);
        }

        public void Handle(HttpListenerContext context, string path, string baseUrl)
        {
            var package = Directory.GetFiles(_folder).FirstOrDefault(f => !string.Equals(Path.GetFileName(f), DescriptionFile, StringComparison.OrdinalIgnoreCase));
            if (package == null)
            {
                HostServer.Reply(context, 404, "text/plain", "Обновлений нет");
                return;
            }

            if (path == "version.xml")
            {
                var descriptionPath = Path.Combine(_folder, DescriptionFile);
                var lines = File.Exists(descriptionPath) ? File.ReadAllLines(descriptionPath) : new string[0];
                HostServer.Reply(context, new XElement("SoftwareVersionDescription",
                    new XElement("Version", lines.FirstOrDefault() ?? ""),
                    new XElement("ReleaseDate", File.GetLastWriteTime(package).ToString("yyyy-MM-ddTHH:mm:ss")),
                    new XElement("Description", string.Join(Environment.NewLine, lines.Skip(1))),
                    new XElement("DownloadUrl", baseUrl + Uri.EscapeDataString(Path.GetFileName(package)))));
            }
            else if (string.Equals(path, Path.GetFileName(package), StringComparison.OrdinalIgnoreCase))
            {
                HostServer.Reply(context, 200, "application/octet-stream", File.ReadAllBytes(package));
            }
            else
            {
                HostServer.Reply(context, 404, "text/plain", "Нет такого файла: " + path);
            }
        }
    }
}
