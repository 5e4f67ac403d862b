using System.Linq;
using Alnotor.RFID.KIZ.DB.Abstract;
using Alnotor.RFID.KIZ.DB.MoveCommits;
using Alnotor.RFID.KIZ.DB.Sales;

namespace Alnotor.RFID.KIZ.DB.Helpers
{
    public static class DocumentsHelper
    {
        /// <summary>
        /// A document can be changed while it is not locked and is not in the state system: never
        /// sent, or its last sending was not sent or was refused. A new document (null) can.
        /// </summary>
        public static bool CanEditDocument(this ICanExchangeWithGism document)
        {
            if (document == null)
                return true;
            if ((document as ILockable)?.IsLocked == true)
                return false;

            var last = document.LastExchangeDocument;
            if (last == null)
                return true;
            switch (last.State)
            {
                case MarkirovkaExchangeDocumentStates.None:
                case MarkirovkaExchangeDocumentStates.Unsended:
                case MarkirovkaExchangeDocumentStates.Rejected:
                case MarkirovkaExchangeDocumentStates.Error:
                case MarkirovkaExchangeDocumentStates.NonCorrect:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// A parent document can be changed while every document sent for it can.
        /// </summary>
        public static bool CanEditDocument(this IParentDocument document)
        {
            switch (document)
            {
                case SalesReturnDocument salesReturn:
                    return salesReturn.ReturnSigns.All(x => x.CanEditDocument())
                        && salesReturn.RejectKizDocuments.All(x => x.CanEditDocument())
                        && salesReturn.SignDetails.All(x => x.CanEditDocument());
                case IncomingMoveDocument incoming:
                    return incoming.MoveCommitSignsDocuments.All(x => x.CanEditDocument())
                        && incoming.MoveOrderCommitDocuments.All(x => x.CanEditDocument())
                        && incoming.MoveOrderCancelDocuments.All(x => x.CanEditDocument());
                default:
                    return true;
            }
        }
    }
}
