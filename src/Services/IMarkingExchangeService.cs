/*
 * Declares document exchange for MarkirovkaExchangeDocument records. A document is built from an
 * XML query string for an ICanExchangeWithGism parent and is optionally sent. File paths can be
 * resolved for both documents and tickets. DocumentProcessing and DocumentProcessed events are
 * raised around the processing.
 */
using System;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.Abstract;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.ViewModel;

namespace Alnotor.RFID.KIZ.WPF.Services
{
    public interface IMarkingExchangeService : INeedStartup
    {
        bool KIZesSynchronization();
        /// <summary>
        /// This overload hands the document back directly. The void overload returns nothing and
        /// reports through status, success and error callbacks instead.
        /// </summary>
        MarkirovkaExchangeDocument CreateAndSendDocument(string xmlQuery, ICanExchangeWithGism parent, bool needSend);
        void CreateAndSendDocument(string xmlQuery, ICanExchangeWithGism parent, bool needSend, Action<string, bool> changeStatus, Action okResultAction, Action<string> errorResultAction);

        string GetFilePath(MarkirovkaExchangeDocument doc);
        string GetFilePath(MarkirovkaExchangeDocumentTicket ticket);
        event EventHandler<DocumentExchangeProcessedEventArgs> DocumentProcessing;
        event EventHandler<DocumentExchangeProcessedEventArgs> DocumentProcessed;
        /// <summary>
        /// ManualExchange and GetIncomMessages signal completion only through their finish
        /// callback.
        /// </summary>
        void ManualExchange(Action finish);

        DressModel FindOrCreateDressModelByGtin(string gtin);
        void DocToError(MarkirovkaExchangeDocument doc, string stateMessage);

        void GetIncomMessages(Action finish);
    }
}
