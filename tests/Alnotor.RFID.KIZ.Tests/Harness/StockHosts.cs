using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using Alnotor.RFID.KIZ.DB;
using Hosts;

namespace Alnotor.RFID.KIZ.Tests.Harness
{
    /// <summary>
    /// The GS1 and GISM stand-ins (stubs/Hosts) on a free port for one kernel, with the profile's
    /// settings pointed at them: GS1 password, marking certificate file (made once per run), no
    /// pause before GS1 downloads. The GISM registry can be given beforehand: the participant of
    /// the profile's GLN signing with that certificate and its KIZ (Sign).
    /// </summary>
    public sealed class StockHosts : IDisposable
    {
        private static readonly string CertificateFile = TestHosts.Certificate("participant");

        private readonly TestHosts _hosts;

        public StockHosts(TestKernel kernel, params XElement[] gismSigns)
        {
            Folder = Path.Combine(TestApp.DataFolder, "hosts-" + Guid.NewGuid().ToString("N"));
            var gln = kernel.Settings.GLN;
            var thumbprint = new X509Certificate2(CertificateFile, "").Thumbprint;
            Directory.CreateDirectory(Path.Combine(Folder, "gism"));
            new XElement("state", new XAttribute("next_id", 1),
                new XElement("participants", new XElement("participant", new XAttribute("gln", gln), new XAttribute("name", "Тест"))),
                new XElement("certificates", new XElement("certificate", new XAttribute("thumbprint", thumbprint), new XAttribute("gln", gln))),
                new XElement("signs", gismSigns.Select(s => { s.SetAttributeValue("owner", gln); return s; })),
                new XElement("documents"), new XElement("orders"), new XElement("queue")).Save(Path.Combine(Folder, "gism", "state.xml"));

            _hosts = new TestHosts(Folder);

            var settings = kernel.Settings;
            settings.GS1ServiceUrl = _hosts.Url("gs1/");
            settings.MarkingServiceUrl = _hosts.Url("gism/");
            settings.GS1Password = "gs1-password";
            settings.SleepBeforeDownloadFromGS1 = 0;
            settings.MarkingCertificateFile = CertificateFile;
            settings.Save();
        }

        public string Folder { get; }

        /// <summary>
        /// A KIZ of the GISM registry, in stock, unmarked or marked with gtin.
        /// </summary>
        public static XElement Sign(string number, string tid, string gtin = null)
        {
            return new XElement("sign", new XAttribute("num", number), new XAttribute("state", "stock"), new XAttribute("marked", gtin != null),
                new XAttribute("tid", tid), new XAttribute("sign_type", "1"), new XAttribute("origin_id", "1"), new XAttribute("size_type", "1"),
                new XAttribute("unify", false), new XAttribute("gtin", gtin ?? ""), new XAttribute("sgtin", ""));
        }

        /// <summary>
        /// The sign as the GISM stand-in keeps it now.
        /// </summary>
        public XElement GismSign(string number)
        {
            return XElement.Load(Path.Combine(Folder, "gism", "state.xml")).Element("signs").Elements("sign").Single(s => (string)s.Attribute("num") == number);
        }

        /// <summary>
        /// A model without GTIN made as the template editor makes it: a template of the seeded
        /// directories and its model in a colour and size.
        /// </summary>
        public static DressModel NewModel(TestKernel kernel, string modelName)
        {
            var db = kernel.Database;
            var brand = db.Brands.FirstOrDefault() ?? new BrandName { Name = "Мех-Тест" };
            var manufacturer = db.Manufacturers.FirstOrDefault() ?? new Manufacturer { Name = "ООО Мех-Тест" };
            var template = new DressModelTemplate
            {
                ModelName = modelName,
                LabelName = db.LabelNames.First(),
                BrandName = brand,
                Manufacturer = manufacturer,
                Country = db.Countries.First(),
                MainFur = db.FurTypes.First(x => x.TNVED != null)
            };
            db.DressModelTemplates.Add(template);
            var model = kernel.Managers.DressModelManager.GetWithoutGtinOrCreateModel(template, db.Colors.First(), db.Sizes.First(), false, out _);
            db.SaveChanges();
            return model;
        }

        public void Dispose()
        {
            _hosts.Dispose();
        }
    }
}
