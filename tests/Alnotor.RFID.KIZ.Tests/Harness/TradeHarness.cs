using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using System.Xml.Linq;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.Abstract;
using Alnotor.RFID.KIZ.IO;
using Alnotor.RFID.KIZ.WPF.Services;
using Hosts;
using Ninject;

namespace Alnotor.RFID.KIZ.Tests.Harness
{
    /// <summary>
    /// Sales and shipments: goods in stock, and the GISM stand-in (stubs/Hosts) the profile's
    /// settings point at, with the exchange services as the program binds them.
    /// </summary>
    public class TradeKernel : TestKernel
    {
        private TestHosts _hosts;

        private int _running;
        private int _passes;
        private DateTime _lastEvent = DateTime.Now;

        public TradeKernel()
        {
            Bind<IMarkingExchangeService>().To<MarkingExchangeService>().InSingletonScope();
            Bind<IDocumentWhichCanExchangeProcessService>().To<DocumentWhichCanExchangeProcessService>().InSingletonScope();
            var exchange = this.Get<IMarkingExchangeService>();
            exchange.DocumentProcessing += (s, e) => { Interlocked.Increment(ref _running); _lastEvent = DateTime.Now; };
            exchange.DocumentProcessed += (s, e) => { Interlocked.Decrement(ref _running); Interlocked.Increment(ref _passes); _lastEvent = DateTime.Now; };
        }

        public IDocumentWhichCanExchangeProcessService Exchange => this.Get<IDocumentWhichCanExchangeProcessService>();

        /// <summary>
        /// Starts the GISM stand-in on a free port and points the settings at it.
        /// </summary>
        public void StartGism()
        {
            _hosts = new TestHosts(Path.Combine(TestApp.App.ProfileFolder, "Hosts"));
            Settings.MarkingServiceUrl = _hosts.Url("gism/");
            Settings.MarkingCertificateFile = TestHosts.Certificate("participant");
            Settings.Save();
        }

        public override void Dispose(bool disposing)
        {
            Wait(() => _running == 0 && (DateTime.Now - _lastEvent).TotalMilliseconds > 300);
            _hosts?.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// A model with a price, in stock at the store with one KIZ per sign number.
        /// </summary>
        public KIZEntity[] Stock(Store store, decimal price, params string[] signNums)
        {
            var model = new DressModel { ModelName = "Шуба " + price, FullName = "Шуба норковая " + price, GTIN = "4600000" + (int)price % 100000 + "1", Price = price, DiscountPrice = price / 2 };
            Database.DressModels.Add(model);
            return signNums.Select(n =>
            {
                var kiz = new KIZEntity { SignNum = n, SignTID = "E280" + n.GetHashCode().ToString("X8") };
                Database.KIZEntities.Add(kiz);
                Managers.RemainsManager.AddToRemains(model, 1, store, kiz);
                return kiz;
            }).ToArray();
        }

        public Store NewStore(string name)
        {
            var store = new Store { Name = name };
            Database.Stores.Add(store);
            Database.SaveChanges();
            return store;
        }

        /// <summary>
        /// Registers the signs in the stand-in as marked and in stock of this profile's GLN, as a
        /// marking sent earlier would.
        /// </summary>
        public void MarkInGism(params KIZEntity[] kizes)
        {
            var thumbprint = "";
            var document = new XElement("query", new XElement("mark_signs", new XElement("sender_gln", Settings.GLNForMarking),
                new XElement("marking_type", "Marking"), new XElement("signs", kizes.Select(k => new XElement("sign", new XElement("sign_num", k.SignNum))))));
            this.Get<IMarkingInteractionService>().CommunicateMessageTX(document.ToString(), ref thumbprint);
        }

        /// <summary>
        /// Puts an item into the stand-in's incoming queue of the GLN, as another participant
        /// would.
        /// </summary>
        public void Enqueue(string gln, int actionId, XElement body)
        {
            _hosts.Post("gism/queue?gln=" + gln + "&action_id=" + actionId, body);
        }

        /// <summary>
        /// Waits for the background exchange to bring every sending of the documents to an answer.
        /// A sending the exchange has not taken yet is sent again with "exchange now": a pass that
        /// has chosen its documents the instant before the request takes the request without it.
        /// </summary>
        public void WaitForAnswers(params ICanExchangeWithGism[] documents)
        {
            for (var i = 0; i < 3; i++)
            {
                WaitForExchange(() => true);
                if (documents.All(d => d.LastExchangeDocument?.State == MarkirovkaExchangeDocumentStates.Sucess
                                       || d.LastExchangeDocument?.State == MarkirovkaExchangeDocumentStates.Rejected))
                    return;
                Exchange.ExchangeWithGISM();
            }
        }

        /// <summary>
        /// Waits until an exchange pass has ended after this call, the exchange has been quiet for a
        /// while, and then done holds. The passes run on pool threads and hand changes of the
        /// document lists to the dispatcher of the thread that made the lists' wrappers, this one:
        /// it is pumped meanwhile, and the lists are read only when no pass runs.
        /// </summary>
        public void WaitForExchange(Func<bool> done)
        {
            var passes = _passes;
            Wait(() => _passes > passes && _running == 0 && (DateTime.Now - _lastEvent).TotalMilliseconds > 300 && done());
        }

        private static void Wait(Func<bool> done)
        {
            for (var i = 0; i < 400 && !done(); i++)
            {
                var frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
                Thread.Sleep(50);
            }
        }
    }
}
