using System;

namespace Alnotor.RFID.KIZ.DB.Abstract
{
    /// <summary>
    /// A document shown in the common document lists: when it was made, what it is called, what
    /// kind it is and how many rows it has.
    /// </summary>
    public interface IDocument
    {
        DateTime CreateDateTime { get; }

        string DocumentTitle { get; }

        string DocumentTypeString { get; }

        /// <summary>
        /// Number of positions; an empty document is not sent.
        /// </summary>
        int RowCount { get; }
    }
}
