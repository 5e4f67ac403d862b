using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Threading;
using Alnotor.Core;
using Alnotor.Core.Services;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.KIZ;
using Alnotor.RFID.KIZ.DB.LogTracker;
using Alnotor.RFID.KIZ.IO.Helpers;
using Alnotor.RFID.KIZ.Tests.Harness;
using Alnotor.RFID.KIZ.WPF;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.ViewModel;
using Ninject;
using Xunit;

namespace Alnotor.RFID.KIZ.Tests.Jobs
{
    /// <summary>
    /// Jobs 1-12: profiles, settings, administration, backup and the change log.
    /// </summary>
    public class AdministrationTests
    {
        /// <summary>
        /// Records what the settings screen tells the update service.
        /// </summary>
        class UpdateSettingsRecorder : IUpdateSettingsService
        {
            public readonly List<string> Changed = new List<string>();

            public void Update(ICollection<string> changedProperties) => Changed.AddRange(changedProperties);
        }

        static SettingsViewModel Settings(TestKernel kernel, IUpdateSettingsService update = null)
        {
            return new SettingsViewModel(new TestScreen(), kernel.Database, kernel.Get<IVerificationService>(),
                kernel.Get<INotificationService>(), kernel.Messages, update ?? new UpdateSettingsRecorder());
        }

        // Job 1: the profile chosen at the start decides the settings file and every folder.
        [Fact]
        public void TheChosenProfileGivesItsSettingsAndFolders()
        {
            TestApp.NewProfile("4600000000015");
            var first = TestApp.App.Profile;
            TestApp.NewProfile("4600000000022");

            TestApp.App.Profile = first;

            Assert.Equal("4600000000015", KIZSettings.Instance.GLN);
            var folder = Path.Combine(TestApp.App.AppDataFolder, first);
            Assert.Equal(Path.Combine(folder, "Database", "Database.sdf"), TestApp.App.DatabaseFile);
            Assert.Equal(Path.Combine(folder, "Backup"), TestApp.App.BackupFolder);
        }

        // Job 4: the settings screen saves what it shows and tells the lists that ShowHided changed.
        [Fact]
        public void SavingTheSettingsWritesThemAndReportsShowHided()
        {
            var kernel = new TestKernel();
            var update = new UpdateSettingsRecorder();
            var vm = Settings(kernel, update);

            vm.Settings.NDS = 10;
            vm.Settings.ShowHided = true;
            vm.Settings.ModelsBookGridView = "<grid/>";
            vm.Gs1Template_f08_0201_Use = true;
            vm.SaveCommand.Execute(null);
            vm.SaveCommand.Execute(null);
            vm.ClearGridViewCommand.Execute(null);

            var saved = new KIZSettings { AutoReload = false };
            saved.Init();
            Assert.Equal(10, saved.NDS);
            Assert.True(saved.ShowHided);
            Assert.Equal("", saved.ModelsBookGridView);
            Assert.True(saved.Gs1Template_f08_0201_Use);
            Assert.Equal(new[] { "ShowHided" }, update.Changed);
            // The GS1 template service is chosen when the container is built.
            Assert.Equal("Был изменен выбор шаблона обмена с ГС1. Для вступления настроек в силу требуется перезапуск программы.", kernel.Messages.Messages.Single());
        }

        // Job 5: the reader found on this computer is kept in the settings and its licence is read.
        [Fact]
        public void TheFoundReaderIsKeptAndItsLicenceLookedUp()
        {
            var kernel = new TestKernel();
            var dir = Environment.GetEnvironmentVariable("RFID_SIM_DIR");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "J1-Reader.json"), "{\"ButtonPresses\": 0, \"Tags\": []}");

            // What ReaderSearchingViewModel and SettingsViewModel.Search do with the reader found.
            var reader = RfidReader.LookupLocalReaders().First(r => r.Id == "J1-Reader");
            kernel.Settings.RfidReaderUrl = reader.Url;
            kernel.Settings.RfidReaderDescription = reader.DisplayName;
            var license = kernel.Get<ILicenseService>();
            license.Refresh();

            Assert.Equal("J1-Reader", license.RfidDeviceId);
            Assert.False(license.IsRfidDeviceLicensed);
            Assert.True(license.IsRfidDeviceDemo);
        }

        // Job 7: a certificate chosen for the marking system is saved by KIZApp as the profile's.
        [Fact]
        public void TheChosenCertificateIsSavedInTheSettings()
        {
            var kernel = new TestKernel();
            var pfx = TestHosts.MakeCertificate(Path.Combine(TestApp.App.ProfileFolder, "gism.pfx"));
            var handler = (EventHandler<CertificateEventArgs>)Delegate.CreateDelegate(typeof(EventHandler<CertificateEventArgs>), TestApp.App,
                typeof(KIZApp).GetMethod("CertificateHelper_CertificateSelected", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance));
            CertificateHelper.CertificateSelected += handler;
            try
            {
                var thumbprint = "";
                var certificate = CertificateHelper.GetCerteficate(ref thumbprint, pfx);

                Assert.Equal(certificate.Thumbprint, KIZSettings.Instance.MarkingCertificateThumbprint);
            }
            finally
            {
                CertificateHelper.CertificateSelected -= handler;
            }
        }

        // Job 7: with no certificate to choose, the settings screen says so.
        [Fact]
        public void NoCertificateToChooseIsNoticed()
        {
            var kernel = new TestKernel();
            var vm = Settings(kernel);

            vm.SetNewCertificatMarkirovkaCommand.Execute(null);

            var notice = (Notify)kernel.Get<INotificationService>().Notifies.Single();
            Assert.Equal("Сертификат не выбран", notice.Message);
            Assert.Null(kernel.Settings.MarkingCertificateThumbprint);
        }

        // Job 8: the terminal databases on this computer are listed, and a new one after a reload.
        [Fact]
        public void TheTerminalDatabasesAreListed()
        {
            var kernel = new TestKernel();
            var first = Path.Combine(Environment.GetEnvironmentVariable("WAREHOUSE_APPS_DIR"), "J1-A" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(first);
            var vm = Settings(kernel);
            var second = first + "-2";
            Directory.CreateDirectory(second);

            vm.ReloadMobileSmartsInstanceCommand.Execute(null);

            Assert.Contains(first, vm.MobileSmartsInstanceList);
            Assert.Contains(second, vm.MobileSmartsInstanceList);
        }

        // Job 9: admin mode opens with the password set for the company's GLN.
        [Fact]
        public void AdminModeOpensWithThePasswordOfTheGln()
        {
            var kernel = new TestKernel("4600000000046");
            Directory.CreateDirectory(Path.GetDirectoryName(VerificationService.PasswordsFile));
            File.AppendAllText(VerificationService.PasswordsFile, Environment.NewLine + "4600000000046=J1-secret" + Environment.NewLine);
            kernel.Settings.AdminModePassword = "J1-secret";
            var vm = Settings(kernel);

            vm.AdminMode = true;
            Assert.True(kernel.Settings.AdminMode);
            vm.AdminMode = false;
            Assert.False(kernel.Settings.AdminMode);
        }

        // Job 11: the backup copies the database file into the Backup folder, the restore puts a
        // chosen copy in its place and reloads. The SQL CE stand-in keeps the data in memory, not in
        // that file, so the test makes the file itself and checks only the files.
        [Fact]
        public void BackupAndRestoreCopyTheDatabaseFile()
        {
            var kernel = new TestKernel();
            var chosen = Path.Combine(TestApp.App.ProfileFolder, "chosen.sdf");
            File.WriteAllText(chosen, "chosen");
            // With no file to back up, nothing is restored.
            kernel.Database.DoRestore(chosen);
            Assert.False(File.Exists(TestApp.App.DatabaseFile));

            File.WriteAllText(TestApp.App.DatabaseFile, "current");
            var document = new RejectKizDocument { DocNumber = "1" };
            new MarkirovkaExchangeDocument(document, true);
            kernel.Database.RejectKizDocuments.Add(document);
            kernel.Database.SaveChanges();
            Assert.NotEmpty(kernel.Database.DocWhichCanExchangeWithGism);

            kernel.Database.DoBackup();

            var backup = Directory.GetFiles(TestApp.App.BackupFolder).Single();
            Assert.Matches(@"^\d{4}_\d{2}_\d{1,2} \d{2}_\d{2}_\d{2}\.sdf$", Path.GetFileName(backup));
            Assert.Equal("current", File.ReadAllText(backup));

            Thread.Sleep(1000);
            kernel.Database.DoRestore(chosen);

            Assert.Equal("chosen", File.ReadAllText(TestApp.App.DatabaseFile));
            Assert.Equal(2, Directory.GetFiles(TestApp.App.BackupFolder).Length);
            Assert.NotEmpty(kernel.Database.Colors);
            // The reloaded documents are the ones the exchange finds, with their exchange documents.
            var restored = kernel.Database.RejectKizDocuments.Single();
            Assert.NotSame(document, restored);
            Assert.Same(restored, kernel.Database.DocWhichCanExchangeWithGism.Single());
            Assert.Same(restored, restored.ExchangeDocuments.Single().Parent);
        }

        // Job 12: every save records the changed entities with their values before and after, and
        // the tracing window finds them by id and type.
        [Fact]
        public void TheChangeLogFindsTheChangesOfAnEntity()
        {
            var kernel = new TestKernel();
            kernel.Settings.LogTrackerEnabled = true;
            var kiz = new KIZEntity { SignNum = "RU-J1TRACE-0000000001", EmitDate = DateTime.Today, SendDate = DateTime.Today };

            kernel.Database.Do(c => c.KIZes.Add(kiz), false);
            kernel.Database.Do(c => c.KIZes.Find(kiz.ID).SignNum = "RU-J1TRACE-0000000002", false);

            // What TracingWindowViewModel.Search asks; the log is written in the background.
            List<IGrouping<ChangeTransaction, ChangeItem>> found = null;
            for (var i = 0; i < 50 && (found == null || found.Count < 2); i++)
            {
                Thread.Sleep(100);
                using (var log = kernel.Database.CreateLogTrackerContext())
                    found = log.ChangeItems.Include(x => x.Parent).Include(x => x.ChangeItemProperties)
                        .Where(x => x.EntityId == kiz.ID).ToList().Where(x => x.EntityType.ContainsIgnoreCase("KIZEntity")).GroupBy(x => x.Parent).ToList();
            }

            Assert.Equal(2, found.Count);
            var added = found.SelectMany(x => x).Single(x => x.EntityState == EntityState.Added);
            Assert.Contains(added.ChangeItemProperties, p => p.PropertyName == "SignNum" && p.AfterChange == "RU-J1TRACE-0000000001");
            var changed = found.SelectMany(x => x).Single(x => x.EntityState == EntityState.Modified).ChangeItemProperties.Single();
            Assert.Equal(("SignNum", "RU-J1TRACE-0000000001", "RU-J1TRACE-0000000002"), (changed.PropertyName, changed.BeforeChange, changed.AfterChange));
            Assert.All(found, x => Assert.Contains("Services.Database.Do", x.Key.StackTrace));
        }
    }
}
