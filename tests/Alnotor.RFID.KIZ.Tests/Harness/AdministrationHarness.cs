using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Alnotor.RFID.KIZ.WPF.View;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Hosts;
using Xunit;

namespace Alnotor.RFID.KIZ.Tests.Harness
{
    /// <summary>
    /// The settings and licence screens as their view models see them.
    /// </summary>
    public class TestScreen : ISettings, ILicense
    {
        public object DataContext { get; set; }
    }

    /// <summary>
    /// The hosts (stubs/Hosts) in-process on a free port, with their data in a folder of their own.
    /// </summary>
    public sealed class TestHosts : System.IDisposable
    {
        public readonly string Folder;
        public readonly HostServer Server;

        /// <param name="folder">the hosts' data, prepared by the test; a new folder when null</param>
        public TestHosts(string folder = null)
        {
            Folder = folder ?? Path.Combine(TestApp.DataFolder, "hosts-" + System.Guid.NewGuid().ToString("N"));
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new HostServer(Folder);
            Server.Start(port);
        }

        public string Url(string path) => Server.BaseUrl + path;

        /// <summary>
        /// Posts to one of the hosts' own methods (for example the GISM queue) and returns the answer.
        /// </summary>
        public string Post(string path, System.Xml.Linq.XElement body)
        {
            using (var client = new WebClient { Encoding = System.Text.Encoding.UTF8 })
                return client.UploadString(Url(path), body.ToString());
        }

        public void Dispose() => Server.Stop();

        /// <summary>
        /// The certificate named so, made once in the run.
        /// </summary>
        public static string Certificate(string name)
        {
            lock (typeof(TestHosts))
            {
                var folder = Directory.CreateDirectory(Path.Combine(TestApp.DataFolder, "certificates")).FullName;
                var pfx = Path.Combine(folder, name + ".pfx");
                return File.Exists(pfx) ? pfx : MakeCertificate(pfx);
            }
        }

        /// <summary>
        /// A self-signed certificate with its key in a .pfx without password, as Mono reads it.
        /// </summary>
        public static string MakeCertificate(string pfx)
        {
            Run("openssl", $"req -x509 -newkey rsa:2048 -nodes -keyout \"{pfx}.key\" -out \"{pfx}.pem\" -days 30 -subj \"/CN=Test Fur Maker\"");
            Run("openssl", $"pkcs12 -export -in \"{pfx}.pem\" -inkey \"{pfx}.key\" -out \"{pfx}\" -passout pass: -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
            return pfx;
        }

        static void Run(string file, string args)
        {
            var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardError = true });
            p.StandardError.ReadToEnd();
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
        }
    }
}
