using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using Alnotor.Infrastructure.CheckUpdate;
using Alnotor.Licensing;
using Alnotor.RFID.KIZ.Tests.Harness;
using Alnotor.RFID.KIZ.WPF;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.ViewModel;
using Ninject;
using Xunit;

namespace Alnotor.RFID.KIZ.Tests.Jobs
{
    /// <summary>
    /// Jobs 13-16 (licence) and 81-84 (update, About, crash report, notices).
    /// </summary>
    public class LicenseAndShellTests
    {
        /// <summary>
        /// Points the licence server's address, an application setting of the program
        /// (Properties.Settings, internal), at the hosts. Set through reflection: Mono aborts when
        /// a test touches the internals of the WPF assembly directly.
        /// </summary>
        static void UseLicenceServer(TestHosts hosts)
        {
            var settings = (ApplicationSettingsBase)typeof(KIZApp).Assembly.GetType("Alnotor.RFID.KIZ.WPF.Properties.Settings").GetProperty("Default").GetValue(null);
            settings["Alnotor_RFID_KIZ_WPF_LicenseService_LicenseService"] = hosts.Url("license/LicenseService.asmx");
        }

        // Job 13: without a licence file the program runs in demo mode. (DeviceId is built from
        // App.DEVICE_ID, and App is WPF's Application: not here.)
        [Fact]
        public void TheLicenceScreenShowsDemoMode()
        {
            var kernel = new TestKernel();
            var vm = new LicenseViewModel(new TestScreen(), kernel.Get<ILicenseService>());

            Assert.False(vm.IsLicensed);
            Assert.True(vm.IsDemo);
            Assert.Null(vm.CurrentLicense);
            Assert.Equal("не поддерживается", vm.SupportDate);
            Assert.True(vm.NoSupport);
            Assert.False(vm.IsReaderSetted);
        }

        // Job 14: the licence server refuses the code; the code stays in the box.
        [Fact]
        public void ActivationByCodeIsRefused()
        {
            using (var hosts = new TestHosts())
            {
                UseLicenceServer(hosts);
                var kernel = new TestKernel();
                var vm = new LicenseViewModel(new TestScreen(), kernel.Get<ILicenseService>());
                vm.ActivationCode = "J1-CODE-0001";

                vm.ActivateCodeCommand.Execute(null);

                Assert.Equal("Неверный код активации!", kernel.Messages.Messages.Single());
                Assert.Equal("J1-CODE-0001", vm.ActivationCode);
                Assert.False(vm.IsLicensed);
            }
        }

        // What Activate checks before it asks the server.
        [Theory]
        [InlineData("", "J1-CODE", "В настройках не задан GLN юридического лица, на которое происходит активация!")]
        [InlineData("4600000000008", "", "Введите код активации!")]
        public void ActivationNeedsGlnAndCode(string gln, string code, string error)
        {
            var kernel = new TestKernel(gln);
            var vm = new LicenseViewModel(new TestScreen(), kernel.Get<ILicenseService>());
            vm.ActivationCode = code;

            vm.ActivateCodeCommand.Execute(null);

            Assert.Equal(error, kernel.Messages.Messages.Single());
        }

        // Job 15: the licence server knows no licence for this computer, and nothing is written.
        // (LicenseService.RestoreLicense starts from DeviceId, which is built from App.DEVICE_ID:
        // not here; its client, LicenseServer, is asked as it asks it.)
        [Fact]
        public void RestoringTheLicenceFindsNone()
        {
            using (var hosts = new TestHosts())
            {
                UseLicenceServer(hosts);
                var licenses = Directory.GetFiles(FolderInfo.GetPlatformLicenseDir()).Length;

                Assert.False(new LicenseServer().RestoreExistedLicense("RFID.KIZ", "KIZ-0123456789ABCDEF-4600000000008"));
                Assert.Equal(licenses, Directory.GetFiles(FolderInfo.GetPlatformLicenseDir()).Length);
            }
        }

        // Job 81: the update address names a newer version, and its package downloads.
        [Fact]
        public void ANewerVersionIsFoundAndDownloaded()
        {
            using (var hosts = new TestHosts())
            {
                var kernel = new TestKernel();
                var update = Directory.CreateDirectory(Path.Combine(hosts.Folder, "update")).FullName;
                File.WriteAllText(Path.Combine(update, "description.txt"), "99.1.0.0\nНовые отчёты");
                File.WriteAllBytes(Path.Combine(update, "KIZ.Desktop.msi"), new byte[] { 1, 2, 3 });
                kernel.Settings.UpdateServiceUrl = hosts.Url("update/version.xml");

                // What ShellViewViewModel.CheckUpdate and DownloadProgressForm do.
                var version = SoftwareVersionDescription.Load(KIZSettings.Instance.UpdateServiceUrl);
                var file = Path.Combine(TestApp.App.ProfileFolder, "KIZ.Desktop.msi");
                using (var client = new WebClient())
                {
                    client.Headers.Add("UpdateFromApp", "true");
                    client.DownloadFile(version.DownloadUrl, file);
                }

                Assert.True(version.IsNewerThan(TestApp.App.CurrentVersion));
                Assert.Contains("Новые отчёты", version.ToString());
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(file));
            }
        }

        // Job 81: no package on the server is no update.
        [Fact]
        public void NoPackageIsNoUpdate()
        {
            using (var hosts = new TestHosts())
            {
                var error = Assert.Throws<WebException>(() => SoftwareVersionDescription.Load(hosts.Url("update/version.xml")));
                Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)error.Response).StatusCode);
            }
        }

        // Job 82: the build date the About window shows. (Title, version and copyright are read
        // from the program's attributes, which Mono cannot read: one of them is WPF's.)
        [Fact]
        public void AboutShowsTheBuildDate()
        {
            Assert.InRange(TestApp.App.BuildDate, new DateTime(2024, 1, 1), DateTime.Now.AddMinutes(1));
        }

        // Job 83: a crash is written as a report with the log attached and the company's GLNs.
        [Fact]
        public void ACrashIsReportedWithTheLog()
        {
            var kernel = new TestKernel("4600000000077");
            TestApp.App.Log.Write("J1 before the crash");
            var reports = Path.Combine(TestApp.App.LogsFolder, "CrashReports");
            var before = Directory.Exists(reports) ? Directory.GetDirectories(reports).Length : 0;

            CrashReporterService.CrashTransaction(() => throw new InvalidOperationException("J1 crash"));

            var report = Directory.GetDirectories(reports).OrderBy(x => x).Last();
            Assert.Equal(before + 1, Directory.GetDirectories(reports).Length);
            var text = File.ReadAllText(Path.Combine(report, "report.txt"));
            Assert.Contains("GLN = 4600000000077 GLN_Mark = 4600000000077", text);
            Assert.Contains("J1 crash", text);
            Assert.True(File.Exists(Path.Combine(report, Path.GetFileName(TestApp.App.LogFile))));
        }

        // Job 84: a notice is shown until it is closed, and its close action runs.
        [Fact]
        public void ANoticeIsShownUntilClosed()
        {
            var service = new NotificationService(new InlineDispatcherService());
            var closed = false;

            service.AddNotify("Обмен", "Нет связи", NotifyLevel.Warning, TimeSpan.FromMinutes(1), () => closed = true);
            var notice = (Notify)service.Notifies.Single();
            Assert.Equal(("Обмен", "Нет связи", NotifyLevel.Warning), (notice.Header, notice.Message, notice.Level));

            notice.CloseCommand.Execute(null);
            Assert.Empty(service.Notifies);
            Assert.True(closed);
        }
    }
}
