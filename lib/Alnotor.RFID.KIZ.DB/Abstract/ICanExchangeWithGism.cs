using System.Collections.Generic;

namespace Alnotor.RFID.KIZ.DB.Abstract
{
    /// <summary>
    /// A document that is sent to the state marking system. Every sending is one
    /// MarkirovkaExchangeDocument; the last one tells the document's state.
    /// </summary>
    public interface ICanExchangeWithGism : IDocument
    {
        /// <summary>
        /// Chooses how the document is exported to XML.
        /// </summary>
        DocumentType DocumentType { get; }

        ICollection<MarkirovkaExchangeDocument> ExchangeDocuments { get; }

        /// <summary>
        /// The newest exchange document, or null when the document was never sent.
        /// </summary>
        MarkirovkaExchangeDocument LastExchangeDocument { get; }
    }
}
