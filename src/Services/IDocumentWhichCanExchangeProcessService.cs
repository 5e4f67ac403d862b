/*
 * Sends documents to GISM and runs the exchange, and takes part in startup through INeedStartup.
 */
namespace Alnotor.RFID.KIZ.WPF.Services
{
    using Alnotor.Core;
    using Alnotor.RFID.KIZ.DB;
    using Alnotor.RFID.KIZ.DB.Abstract;

    public interface IDocumentWhichCanExchangeProcessService : INeedStartup
    {
        void SendDocument(ICanExchangeWithGism document);
        void SendDocuments(params ICanExchangeWithGism[] documents);
        void ExchangeWithGISM();
        string CreateXmlFile(ICanExchangeWithGism doc);
        /// <summary>
        /// Returns a MarkirovkaExchangeDocument, the entity whose Session_ui the ObjectId migration
        /// matches against ticket files.
        /// </summary>
        MarkirovkaExchangeDocument CreateExchangeDocument(ICanExchangeWithGism doc);
        MarkirovkaExchangeDocument CreateAndSendExchangeDocument(ICanExchangeWithGism doc);
    }
}
