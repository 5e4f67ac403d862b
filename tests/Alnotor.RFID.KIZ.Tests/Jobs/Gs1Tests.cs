/*
 * Drives the GS1 exchange service through the calls its dialogs and background watcher make:
 * issuing GTINs to new models, downloading the company catalogue, publishing a new date, exporting
 * models to a spreadsheet, and handling cancelled, old or often-failed tasks. Each test builds its
 * own TestKernel. Where the service talks to GS1, the work runs inside a StockHosts scope whose
 * Folder holds the per-GLN catalogue files checked afterwards. Service binds the service as a
 * singleton before resolving it, Run turns the service's ok and error callbacks into a blocking
 * result, and RunWatcherPass fires the watcher's timer handler by reflection so queued tasks are
 * processed at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Alnotor.Core.Collections;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.Tests.Harness;
using Alnotor.RFID.KIZ.WPF.Services;
using Ninject;
using Xunit;

namespace Alnotor.RFID.KIZ.Tests.Jobs
{
    /// <summary>
    /// Jobs 29-34: GTINs from GS1, through GS1ExchangeService against the GS1 stand-in. The dialogs
    /// around it (ProcessGtinOnlineViewModel and the others) are WPF; the tests call the service
    /// as they do and wait for the callback they pass.
    /// </summary>
    public class Gs1Tests
    {
        /// <summary>
        /// Upper bound for each Run call, so a service that never calls back fails the test after a
        /// minute instead of hanging it.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(60);

        private static GS1ExchangeService Service(TestKernel kernel)
        {
            // Singleton scope makes repeated Get calls for the interface in this kernel return one
            // instance. The cast is needed because RunWatcherPass reads a field declared on
            // GS1ExchangeService.
            kernel.Bind<IGS1ExchangeService>().To<GS1ExchangeService>().InSingletonScope();
            return (GS1ExchangeService)kernel.Get<IGS1ExchangeService>();
        }

        /// <summary>
        /// Runs the callbacks' outcome: null after okResultAction, else the error text.
        /// </summary>
        private static string Run(Action<Action, Action<string>> start)
        {
            // start receives an ok callback and an error callback, and either one releases this
            // event.
            var done = new ManualResetEventSlim();
            string error = null;
            // A null error text is stored as the empty string, so a failure reported without a
            // message still returns non-null and fails the callers' Assert.Null.
            start(() => done.Set(), e => { error = e ?? ""; done.Set(); });
            // The wait is bounded by Wait. On a timeout the assertion fails with the given message
            // instead of returning null as if the call had succeeded.
            Assert.True(done.Wait(Wait), "нет ответа от сервиса GS1");
            return error;
        }

        private static XElement Card(StockHosts hosts, string gln, string gtin)
        {
            // Reads the catalogue kept for the GLN under the hosts' folder and returns the one
            // card with that GTIN. Single throws if the card is missing or duplicated.
            return XElement.Load(Path.Combine(hosts.Folder, "gs1", gln, "catalogue.xml")).Elements("card").Single(c => (string)c.Attribute("gtin") == gtin);
        }

        [Fact]
        public void Job29_ProduceGtinWritesTheGtinsFromGs1ToTheModels()
        {
            var kernel = new TestKernel();
            using (new StockHosts(kernel))
            {
                // Two models, so the test can check that one call gives each model its own GTIN.
                var models = new[] { StockHosts.NewModel(kernel, "Модель 1"), StockHosts.NewModel(kernel, "Модель 2") };
                GS1ExchangeTask task = null;

                // The task is captured inside the lambda because Run returns only the error. The
                // progress callback is ignored.
                Assert.Null(Run((ok, error) => task = Service(kernel).ProduceGtinAsync(models, (s, f) => { }, ok, error)));

                Assert.Equal(GS1ExchangeTask.Statuses.OK, task.Status);
                // Each GTIN must be thirteen digits: the seven fixed digits 4600000 followed by
                // six more.
                Assert.All(models, m => Assert.Matches("^4600000[0-9]{6}$", m.GTIN));
                Assert.NotEqual(models[0].GTIN, models[1].GTIN);
                // The notification service must hold a Notify whose message includes the second
                // model's GTIN.
                Assert.Contains(kernel.Get<INotificationService>().Notifies.OfType<Notify>(), n => n.Message.Contains(models[1].GTIN));
            }
        }

        [Fact]
        public void Job30_LoadAllDownloadsEveryModelOfTheCompanyFromGs1()
        {
            var kernel = new TestKernel();
            using (var hosts = new StockHosts(kernel))
            {
                var model = StockHosts.NewModel(kernel, "Модель 1");
                var service = Service(kernel);
                // The model gets a GTIN first, so the company catalogue on the GS1 side holds a
                // card for it before the full download.
                Assert.Null(Run((ok, error) => service.ProduceGtinAsync(new[] { model }, (s, f) => { }, ok, error)));
                GS1ExchangeTask task = null;

                // As the start screen asks for it. The catalogue's rows are then imported by
                // SilentImport, whose SheetRow takes the database from ViewModelLocator (WPF): here
                // the test sees the catalogue file fetched.
                Assert.Null(Run((ok, error) => task = service.LoadAllAsync(kernel.Settings.GLN, kernel.Settings.GS1Password, (s, f) => { }, ok, error)));

                Assert.Equal(GS1ExchangeTask.Statuses.OK, task.Status);
                // The downloaded file is read back with the Excel service. GetPathToImportFile
                // maps the task's FileName to the path it is loaded from.
                var rows = kernel.Get<IGS1ExcelService>().LoadDataTableFromFile(GS1ExchangeService.GetPathToImportFile(task.FileName)).Rows.Cast<System.Data.DataRow>();
                // Column 3 holds the GTIN and column 4 holds the AlnotorID= marker with the
                // model's ID, which ties the row back to the local model.
                Assert.Contains(rows, r => (string)r[3] == model.GTIN && (string)r[4] == "AlnotorID=" + model.ID);
            }
        }

        [Fact]
        public void Job31_UpdateDateToPublishesTheModelsWithTheNewDate()
        {
            var kernel = new TestKernel();
            using (var hosts = new StockHosts(kernel))
            {
                var model = StockHosts.NewModel(kernel, "Модель 1");
                var service = Service(kernel);
                Assert.Null(Run((ok, error) => service.ProduceGtinAsync(new[] { model }, (s, f) => { }, ok, error)));
                // The GTIN is kept so the test can check that publishing the date leaves it
                // unchanged.
                var gtin = model.GTIN;
                var date = new DateTime(2031, 3, 4);

                Assert.Null(Run((ok, error) => service.UpdateDateTo(new[] { model }, date, (s, f) => { }, ok, error)));

                Assert.Equal(gtin, model.GTIN);
                // The fifth c element of the model's card in the catalogue must hold the new date
                // in the current culture's short date format.
                Assert.Equal(date.ToShortDateString(), Card(hosts, kernel.Settings.GLN, gtin).Elements("c").ElementAt(4).Value);
            }
        }

        [Fact]
        public void Job32_TheModelsAreSavedToAFileForManualUpload()
        {
            var kernel = new TestKernel();
            var model = StockHosts.NewModel(kernel, "Модель 1");
            var excel = kernel.Get<IGS1ExcelService>();
            // No StockHosts scope is used here, because the export writes a local file in the
            // profile folder without talking to GS1.
            var file = Path.Combine(TestApp.App.ProfileFolder, "Markirator_export.xlsx");

            // What SaveFileCommand does with the file chosen in the save dialog.
            excel.SilentExport(new List<DressModel> { model }, file);

            // Single requires exactly one data row for the one exported model. Column 4 carries
            // the ID marker and column 7 carries CorrectFullName.
            var row = excel.LoadDataTableFromFile(file).Rows.Cast<System.Data.DataRow>().Single();
            Assert.Equal("AlnotorID=" + model.ID, row[4]);
            Assert.Equal(model.CorrectFullName, row[7]);
        }

        [Fact]
        public void Job33_ACancelledTaskIsLeftAloneUntilItIsUncancelled()
        {
            var kernel = new TestKernel();
            using (new StockHosts(kernel))
            {
                var model = StockHosts.NewModel(kernel, "Модель 1");
                var service = Service(kernel);
                // Queues a task in the database instead of sending it at once. The Single below
                // requires that exactly one task was created.
                service.ProduceGtinSilentInBackground(new[] { model });
                var task = kernel.Database.GS1ExchangeTasks.Single();

                // Gs1TaskViewModel.CancelTaskExchangeCommand with the check box ticked, then cleared.
                task.Canceled = true;
                // Saved before each pass, so the flag is in the database when the watcher runs.
                kernel.Database.SaveChanges();
                RunWatcherPass(service);
                // While cancelled, the task stays ToSend after a pass. Once the flag is cleared,
                // the next pass completes it and the model gets a GTIN.
                Assert.Equal(GS1ExchangeTask.Statuses.ToSend, task.Status);

                task.Canceled = false;
                kernel.Database.SaveChanges();
                RunWatcherPass(service);
                Assert.Equal(GS1ExchangeTask.Statuses.OK, task.Status);
                Assert.NotNull(model.GTIN);
            }
        }

        [Fact]
        public void Job34_TheBackgroundExchangeSendsPendingTasksAndDropsOldOnes()
        {
            var kernel = new TestKernel();
            // Automatic exchange is switched on for this test before the watcher pass.
            kernel.Settings.GS1AutoExchange = true;
            using (new StockHosts(kernel))
            {
                var model = StockHosts.NewModel(kernel, "Модель 1");
                // A task created eight days ago, added next to the new one so a single pass both
                // sends the new task and drops the old one.
                var old = new GS1ExchangeTask(new[] { StockHosts.NewModel(kernel, "Модель 2") }) { CreationTime = DateTime.Now.AddDays(-8) };
                kernel.Database.GS1ExchangeTasks.Add(old);
                kernel.Database.SaveChanges();
                var service = Service(kernel);
                service.ProduceGtinSilentInBackground(new[] { model });

                RunWatcherPass(service);

                Assert.NotNull(model.GTIN);
                Assert.True(old.Canceled);
                // The notice reports one cancelled task, which matches the single old task added.
                Assert.Contains(kernel.Get<INotificationService>().Notifies.OfType<Notify>(), n => n.Message.Contains("1 заданий было отменено"));
            }
        }

        /// <summary>
        /// Two cases: an age of zero with 301 attempts, and an age of eight days with no attempts.
        /// </summary>
        [Theory]
        [InlineData(0, 301)]
        [InlineData(8, 0)]
        public void Gs1TasksTooOldOrFailedTooOftenAreCancelledWithoutAConnection(int ageDays, int attempts)
        {
            var kernel = new TestKernel();
            // The service URL points at port 1 on the local host, so the task has to be cancelled
            // without any exchange succeeding.
            kernel.Settings.GS1ServiceUrl = "http://127.0.0.1:1/gs1/";
            var task = new GS1ExchangeTask(new[] { StockHosts.NewModel(kernel, "Модель 1") }) { CreationTime = DateTime.Now.AddDays(-ageDays), NumberOfAttempts = attempts };
            kernel.Database.GS1ExchangeTasks.Add(task);
            kernel.Database.SaveChanges();

            RunWatcherPass(Service(kernel));

            Assert.True(task.Canceled);
            Assert.Equal(GS1ExchangeTask.Statuses.ToSend, task.Status);
            // The status stays ToSend and the attempt count is unchanged, which shows the pass
            // cancelled the task without trying to send it.
            Assert.Equal(attempts, task.NumberOfAttempts);
        }

        /// <summary>
        /// One pass of the service's background watcher now, instead of a minute after the start.
        /// </summary>
        private static void RunWatcherPass(GS1ExchangeService service)
        {
            // _watcher is private, so it is read by reflection. Renaming the field or OnTimer
            // breaks this at run time with a null reference rather than at compile time.
            var watcher = (ProcessCollectionWatcher<GS1ExchangeTask>)typeof(GS1ExchangeService).GetField("_watcher", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service);
            var process = typeof(ProcessCollectionWatcher<GS1ExchangeTask>).GetMethod("OnTimer", BindingFlags.NonPublic | BindingFlags.Instance);
            // Invoke runs OnTimer on the test thread, with null as its state argument.
            process.Invoke(watcher, new object[] { null });
        }
    }
}
