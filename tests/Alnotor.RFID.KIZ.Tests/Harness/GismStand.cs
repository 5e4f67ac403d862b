using System;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.IO;
using Alnotor.RFID.KIZ.WPF.Services;
using Hosts;
using Ninject;
using Xunit;

namespace Alnotor.RFID.KIZ.Tests.Harness
{
    /// <summary>
    /// The marking system for one test: the GISM stand-in of stubs/Hosts on a free port, and the
    /// program's container on a fresh profile that signs with a certificate file of its own and
    /// talks to that stand-in. The exchange services are bound as ViewModelLocator binds them.
    /// </summary>
    public sealed class GismStand : IDisposable
    {
        public const string Gln = "4600000000008";
        public const string OtherGln = "4600000000022";

        private readonly TestHosts _hosts = new TestHosts();

        public HostServer Server => _hosts.Server;
        public readonly TestKernel Kernel;
        public readonly UiDispatcherService Dispatcher = new UiDispatcherService();

        public GismStand()
        {
            Kernel = new TestKernel(Gln);
            Kernel.Settings.MarkingServiceUrl = Url;
            Kernel.Settings.MarkingCertificateFile = TestHosts.Certificate("participant");
            Kernel.Settings.Save();
            Kernel.Rebind<IDispatcherService>().ToConstant(Dispatcher);
            Kernel.Bind<IMarkingExchangeService>().To<MarkingExchangeService>().InSingletonScope();
            Kernel.Bind<IDocumentWhichCanExchangeProcessService>().To<DocumentWhichCanExchangeProcessService>().InSingletonScope();
        }

        /// <summary>
        /// Does the user's part (what a window does on the UI thread) one at a time with the work
        /// the background exchange hands to the UI thread.
        /// </summary>
        public void Ui(Action action) => Dispatcher.InvokeSilent(action);

        public T Ui<T>(Func<T> action) => Dispatcher.InvokeSilent(action);

        public string Url => Server.BaseUrl + "gism/";

        public IMarkingExchangeService Exchange => Kernel.Get<IMarkingExchangeService>();

        public IDatabase Database => Kernel.Database;

        /// <summary>
        /// Runs "exchange now" until it has taken the document: a pass that has chosen its
        /// documents the instant before the request takes the request without it.
        /// </summary>
        public void ManualExchange(MarkirovkaExchangeDocument document)
        {
            for (var i = 0; i < 3 && (i == 0 || document.NeedSend); i++)
            {
                using (var done = new ManualResetEventSlim())
                {
                    Exchange.ManualExchange(done.Set);
                    Assert.True(done.Wait(TimeSpan.FromSeconds(30)), "обмен не закончился");
                }
            }
        }

        /// <summary>
        /// Waits until the document's last sending has its final state.
        /// </summary>
        public MarkirovkaExchangeDocument WaitAnswer(Alnotor.RFID.KIZ.DB.Abstract.ICanExchangeWithGism document)
        {
            Until(() => document.LastExchangeDocument?.State == MarkirovkaExchangeDocumentStates.Sucess
                        || document.LastExchangeDocument?.State == MarkirovkaExchangeDocumentStates.Rejected);
            return document.LastExchangeDocument;
        }

        /// <summary>
        /// Waits for what the background exchange does.
        /// </summary>
        public static void Until(Func<bool> condition)
        {
            var end = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "не дождались обмена");
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Posts to the stand-in's own methods (participants, queue) and returns the answer.
        /// </summary>
        public XElement Post(string method, XElement body)
        {
            return XElement.Parse(_hosts.Post("gism/" + method, body));
        }

        /// <summary>
        /// Another participant of the system (OtherGln, registered with its name, INN and KPP),
        /// signing with its own certificate; what it sends to this participant comes to its queue.
        /// </summary>
        public IMarkingInteractionService Counterparty()
        {
            Post("participants", new XElement("participant", new XElement("gln", OtherGln), new XElement("name", "ООО Северный мех"),
                new XElement("inn", "7701000001"), new XElement("kpp", "770101001")));
            return new MarkingInteractionService(new Participant { MarkingServiceUrl = Url, MarkingCertificateFile = TestHosts.Certificate("counterparty") });
        }

        private class Participant : IExchangeSettings
        {
            public string MarkingServiceUrl { get; set; }
            public string MarkingCertificateFile { get; set; }
            public string GS1ServiceUrl { get; set; }
        }

        public void Dispose()
        {
            _hosts.Dispose();
        }
    }

    /// <summary>
    /// The UI thread's dispatcher for tests where the exchange runs in the background: the work
    /// handed to it runs on the calling thread, one piece at a time, as on the one UI thread.
    /// </summary>
    public class UiDispatcherService : IDispatcherService
    {
        private readonly object _ui = new object();

        public void InvokeSilent(Action action) { lock (_ui) action(); }
        public T InvokeSilent<T>(Func<T> action) { lock (_ui) return action(); }
        public void Invoke(string title, string message, Action action) => InvokeSilent(action);
        public void SetPercent(double value) { }
        public void BeginInvoke(Action action) => InvokeSilent(action);
    }
}
