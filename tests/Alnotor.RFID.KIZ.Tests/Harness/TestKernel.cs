/*
 * Builds the program's Ninject container for a test on a fresh profile. The constructor makes the
 * profile, saves its settings and runs KIZApp.OnStartup, then binds the services, with test
 * doubles for messages and file dialogs, and last loads the database. Database and Managers
 * resolve from the kernel on each read.
 */
using System;
using System.Waf.Applications.Services;
using Alnotor.Core;
using Alnotor.Core.Services;
using Alnotor.RFID.KIZ.IO;
using Alnotor.RFID.KIZ.WPF;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View.Import;
using Ninject;

namespace Alnotor.RFID.KIZ.Tests.Harness
{
    /// <summary>
    /// The program's container without its views: the data managers module of the program and the
    /// services as ViewModelLocator binds them, with the message box, the dispatcher and the
    /// waiting window replaced by test doubles (they are WPF). Each kernel works on a new profile
    /// with its own database, loaded as at the start.
    /// </summary>
    public class TestKernel : StandardKernel
    {
        /// <summary>
        /// Bound as constants, so tests read the recorded messages here and set Answer for the
        /// questions.
        /// </summary>
        public readonly TestMessageService Messages = new TestMessageService();
        /// <summary>
        /// Tests set FileName before an export to choose the save path; null acts as a cancelled
        /// dialog.
        /// </summary>
        public readonly TestFileDialogService FileDialogs = new TestFileDialogService();
        public readonly KIZSettings Settings;

        public TestKernel(string gln = "4600000000008", bool f08_0201 = false)
            : base(new DatabaseManagerFactory())
        {
            // A new profile per kernel gives each test its own settings and database.
            Settings = TestApp.NewProfile(gln);
            Settings.Gs1Template_f08_0201_Use = f08_0201;
            // The flag is saved before KIZApp.OnStartup runs.
            Settings.Save();
            KIZApp.OnStartup();

            Bind<IMessageService>().ToConstant(Messages);
            Bind<IFileDialogService>().ToConstant(FileDialogs);
            Bind<IDispatcherService>().To<InlineDispatcherService>().InSingletonScope();
            Bind<IWaitingService>().To<InlineWaitingService>().InSingletonScope();
            Bind<IZipService>().To<ZipService>().InSingletonScope();
            Bind<IRfidService>().To<RfidService>().InSingletonScope();
            Bind<ILicenseService>().To<LicenseService>().InSingletonScope();
            Bind<IExportService>().To<ExportService>().InSingletonScope();
            // ToMethod reads KIZSettings.Instance on every resolve, so the settings of the current
            // profile are returned.
            Bind<IExchangeSettings>().ToMethod(x => KIZSettings.Instance);
            Bind<IGs1LowLevelInteractionService>().To<GS1IOLowLevelInteractionService>().InSingletonScope();
            // The same flag that went into the settings picks the Excel service.
            if (f08_0201)
                Bind<IGS1ExcelService>().To<Gs1ExcelService_f08_0201>().InSingletonScope();
            else
                Bind<IGS1ExcelService>().To<GS1ExcelService>().InSingletonScope();
            Bind<IExcelService>().To<ExcelService>().InSingletonScope();
            Bind<IMarkingInteractionService>().To<MarkingInteractionService>().InSingletonScope();
            Bind<IMarkingWebInteractionService>().To<MarkingWebInteractionService>().InSingletonScope();
            Bind<INotificationService>().To<NotificationService>().InSingletonScope();
            Bind<IMarkingQueueService>().To<MarkingQueueService>().InSingletonScope();
            Bind<IVerificationService>().To<VerificationService>().InSingletonScope();

            // Runs after all bindings, since resolving the database may need them.
            Database.LoadAll();
            // A static field, so the last kernel made sets it for all.
            SheetRow.Database = Database;
        }

        public IDatabase Database => this.Get<IDatabase>();

        public IDatabaseManagerFactory Managers => this.Get<IDatabaseManagerFactory>();
    }
}
