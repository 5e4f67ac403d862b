/*
 * Reads the marking documents from the mobile storage app, turns each one into a marking session
 * in the database, and then removes from storage only the documents whose session was saved.
 * Import sets the order: read the documents and disconnect, process every document against the
 * database with no storage connection open, then select the app again and remove the saved ones.
 * For each document line, the fields named by TsdFieldIndexes are read, the KIZ record and a
 * store-less remain are looked up, the TIDs are compared, and the item is marked. Any failure
 * drops the whole document. Results and errors go to the notification service, with the document
 * name as the header.
 */
using System;
using System.Linq;
using Alnotor.Core;
using Alnotor.Warehouse;
using Alnotor.Core.Helpers;
using Alnotor.RFID.KIZ.DB;

namespace Alnotor.RFID.KIZ.WPF.Services
{
    public class ImportTsdMarkingDocumentService : IImportTsdMarkingDocumentService
    {
        #region class members
        /// <summary>
        /// If this is null, AddSessionAt returns an empty collection, so nothing is removed from
        /// storage.
        /// </summary>
        private IDatabase _database;
        /// <summary>
        /// Supplies the field names that GetItem passes to GetField for each document line.
        /// </summary>
        private TsdFieldIndexes _fieldIndexes;

        /// <summary>
        /// May be null; Notify then drops every message.
        /// </summary>
        private INotificationService _notifyService;
        #endregion

        #region constructor
        public ImportTsdMarkingDocumentService(IDatabase database, INotificationService notifyService)
        {
            _database = database;
            _notifyService = notifyService;
            _fieldIndexes = new TsdFieldIndexes();
        }
        #endregion

        public void Import()
        {
            // One connector serves both storage phases. Each phase selects the app again and
            // disconnects in its finally block, so no connection stays open while the database
            // work runs.
            StorageConnector connector = new StorageConnector();
            // A null result is passed on, and AddSessionAt then returns an empty collection.
            var tsdDocuments = GetDocumentsTsd(connector);

            var importedDocuments = AddSessionAt(tsdDocuments);

            // Only documents whose session was saved are passed here. Documents that failed or
            // were empty are not removed.
            RemoveSavedDocuments(connector, importedDocuments);
        }

        /// <summary>
        /// Builds the notification bodies. Every builder starts with DocNotSave, and BodyNextLine
        /// (a newline plus a tab) puts each further part on its own indented line.
        /// </summary>
        private static class MessageTerms
        {
            public static string DocNotSave = "Документ не сохранен.";
            public static string DocSave = "Документ сохранен.";
            public static string DocEmpty = "Отсутствуют позиции продуктов.";
            public static string AbsentIn = "Отсутствует в";
            public static string NotEquals = "не совпадают";
            public static string ReadFields = "Чтение полей";
            public static string Kiz = "КИЗ";
            public static string Model = "Модель";
            public static string WordDelimiter = " ";
            public static string BodyNextLine = "\n\t";
            public static string Tsd = "ТСД";
            public static string Bd = "БД";

            public static string NotEqualsKiz(string bdKiz, string tsdKiz)
            {
                return DocNotSave + BodyNextLine + Kiz + NotEquals + BodyNextLine + Bd + WordDelimiter + bdKiz + BodyNextLine + Tsd + WordDelimiter + tsdKiz;
            }

            public static string BdMessage(string bdGtin, string bdFullName, string bdKiz, string message)
            {
                return DocNotSave + BodyNextLine + bdGtin + WordDelimiter + bdFullName + BodyNextLine + bdKiz + BodyNextLine + message;
            }

            public static string AbsentKizInBd(string absentKiz)
            {
                return DocNotSave + BodyNextLine + Kiz + WordDelimiter + absentKiz + BodyNextLine + AbsentIn + WordDelimiter + Bd;
            }

            public static string AbsentModelInBd(string absentModel)
            {
                return DocNotSave + BodyNextLine + Model + WordDelimiter + absentModel + BodyNextLine + AbsentIn + WordDelimiter + Bd;
            }

            public static string EmptyDocument()
            {
                return DocNotSave + BodyNextLine + DocEmpty;
            }

            public static string ReadFieldsTsd()
            {
                return DocNotSave + BodyNextLine + ReadFields + WordDelimiter + Tsd;
            }
        }

        /// <summary>
        /// Holds the values read from one document line. GetItem guarantees that Kiz, Barcode and
        /// TagId are non-empty, while Tid may be null.
        /// </summary>
        private class TsdDocItem
        {
            public TsdDocItem(string tsdKiz, string tsdBarcode, string tsdTid, string tsdTagId, string productName)
            {
                Kiz = tsdKiz;
                Barcode = tsdBarcode;
                Tid = tsdTid;
                TagId = tsdTagId;
                ProductName = productName;
            }

            public string Kiz { get; private set; }
            public string Barcode { get; private set; }
            public string Tid { get; private set; }
            public string TagId { get; private set; }
            public string ProductName { get; private set; }
        }

        #region get documents from tsd
        /// <summary>
        /// Returns null when no app is selected or when any call throws; the exception is logged
        /// first.
        /// </summary>
        private static DocumentCollection GetDocumentsTsd(StorageConnector connector)
        {
            DocumentCollection collection = null;
            try
            {
                var app = connector.SelectCurrentApp(ConfigBase<KIZSettings>.Instance.MobileSmartsConnectionString);
                if (app != null)
                {
                    collection = connector.GetDocuments("Маркировка", true);
                }
            }
            catch (Exception exc)
            {
                SingletonBase<KIZApp>.Instance.Log.Write(exc);
            }
            finally
            {
                connector.Disconnect();
            }
            return collection;
        }
        #endregion
        #region save session; delete documents
        /// <summary>
        /// Exceptions are logged and swallowed, because Import has no result to report.
        /// </summary>
        private static void RemoveSavedDocuments(StorageConnector connector, DocumentCollection savedDocumentList)
        {
            try
            {
                var app = connector.SelectCurrentApp(ConfigBase<KIZSettings>.Instance.MobileSmartsConnectionString);
                if (app != null)
                {
                    connector.RemoveDocuments(savedDocumentList);
                }
            }
            catch (Exception exc)
            {
                SingletonBase<KIZApp>.Instance.Log.Write(exc);
            }
            finally
            {
                connector.Disconnect();
            }
        }

        #region prepare
        /// <summary>
        /// Return only imported tsd documents
        /// </summary>
        private DocumentCollection AddSessionAt(DocumentCollection documentCollection)
        {
            var importedDocuments = new DocumentCollection();
            if (documentCollection != null && _database != null)
            {
                // Each document is all or nothing: the first failing item stops that document, and
                // the items it marked before are unmarked again; their stock movements stay in the
                // history.
                foreach (Document tsdDocument in documentCollection)
                {
                    // The header gains one product name per line that is read successfully. An
                    // error after product B of document D1 then carries the header "D1 A B".
                    var notifyErrorHeader = tsdDocument.Name;
                    var msgError = string.Empty;

                    var notImportedDocument = false;

                    // Collects the marked items of this document only. The session is either saved
                    // as one unit or its items are unmarked below.
                    var markingSession = new MarkingSession();
                    foreach (DocumentItem documentItem in tsdDocument.CurrentItems)
                    {
                        var tsdDocItem = GetItem(documentItem);
                        if (tsdDocItem == null)
                        {
                            notImportedDocument = true;
                            msgError = MessageTerms.ReadFieldsTsd();
                            break;
                        }

                        notifyErrorHeader = notifyErrorHeader + MessageTerms.WordDelimiter + documentItem.ProductName;
                        // The KIZ is checked before the remain, so a line missing both reports
                        // only the missing KIZ.
                        var kizEntity = FindKizInBd(tsdDocItem);
                        if (kizEntity == null)
                        {
                            msgError = MessageTerms.AbsentKizInBd(tsdDocItem.Kiz);
                            notImportedDocument = true;
                            break;
                        }

                        var remainEntity = FindRemainInBd(tsdDocItem);
                        if (remainEntity == null)
                        {
                            // The message names the model by its scanned barcode and product name,
                            // on separate lines.
                            msgError = MessageTerms.AbsentModelInBd(tsdDocItem.Barcode + MessageTerms.BodyNextLine + tsdDocItem.ProductName);
                            notImportedDocument = true;
                            break;
                        }
                        // MarkingPrepare sets msgError itself on failure, so no message is built
                        // here.
                        if (!MarkingPrepare(markingSession, kizEntity, remainEntity, tsdDocItem, out msgError))
                        {
                            notImportedDocument = true;
                            break;
                        }
                    }

                    if (notImportedDocument)
                    {
                        foreach (var markingItem in markingSession.MarkingItems)
                            _database.DatabaseManagerFactory.MarkingManager.UnMarkItem(markingItem.KIZEntity);
                        Notify(notifyErrorHeader, msgError, NotifyLevel.Error);
                    }
                    else if (SaveSession(notifyErrorHeader, markingSession))
                    {
                        importedDocuments.Add(tsdDocument);
                    }
                }
            }
            return importedDocuments;
        }

        /// <summary>
        /// Returns true only after SaveChanges succeeds. A session with no items gets a warning and
        /// returns false, so a document without lines is never removed from storage. On an
        /// exception, the session is taken back out of MarkingSessions and an error is shown.
        /// </summary>
        private bool SaveSession(string notifyErrorHeader, MarkingSession session)
        {
            if (session.MarkingItems.Count > 0)
            {
                try
                {
                    _database.MarkingSessions.Add(session);
                    _database.SaveChanges();

                    Notify(notifyErrorHeader, MessageTerms.DocSave, NotifyLevel.OK);
                    return true;
                }
                catch (Exception exc)
                {
                    SingletonBase<KIZApp>.Instance.Log.Write(exc);
                    _database.MarkingSessions.Remove(session);
                    Notify(notifyErrorHeader, MessageTerms.DocNotSave, NotifyLevel.Error);
                }
            }
            else
            {
                Notify(notifyErrorHeader, MessageTerms.EmptyDocument(), NotifyLevel.Warning);
            }
            return false;
        }

        private KIZEntity FindKizInBd(TsdDocItem tsdDocItem)
        {
            // Matches SignNum exactly. If several records match, the first one the query returns
            // is used.
            return _database.KIZEntities.Where(ke => ke.SignNum == tsdDocItem.Kiz).FirstOrDefault();
        }

        private Remain FindRemainInBd(TsdDocItem tsdDocItem)
        {
            // Only remains with no store qualify, matched by the model's GTIN against the scanned
            // barcode.
            return _database.Remains.Where(r => r.Store == null && r.DressModel.GTIN == tsdDocItem.Barcode).FirstOrDefault();
        }

        /// <summary>
        /// Returns false with msgError set when the TIDs do not match or when MarkItem throws. On
        /// success msgError is empty.
        /// </summary>
        private bool MarkingPrepare(MarkingSession session, KIZEntity kizEntity, Remain remainEntity, TsdDocItem tsdDocItem, out string msgError)
        {
            var flag = false;
            msgError = string.Empty;

            // A KIZ with no stored TID takes the scanned one. The prefix check below then passes
            // for any non-null scanned TID, and a null scanned TID fails it.
            if (kizEntity.SignTID.IsNullOrEmpty())
            {
                kizEntity.SignTID = tsdDocItem.Tid;
            }
            // The scanned TID must start with the stored one, ignoring case. For example, a stored
            // "E280" accepts a scanned "e2801160".
            if (StartWithIgnoreCase(tsdDocItem.Tid, kizEntity.SignTID))
            {
                kizEntity.WritedTagId = tsdDocItem.TagId;
                // SGTIN96 is derived from the written tag id by HexToBinaryString.
                kizEntity.SGTIN96 = HEXHelper.HexToBinaryString(kizEntity.WritedTagId);
                try
                {
                    _database.DatabaseManagerFactory.MarkingManager.MarkItem(session, remainEntity, kizEntity, MarkingItemProductType.Imported);
                    flag = true;
                }
                catch (Exception exc)
                {
                    // The exception text is shown after the model GTIN, the full name and the KIZ
                    // number.
                    msgError = MessageTerms.BdMessage(remainEntity.DressModel.GTIN, remainEntity.DressModel.FullName, kizEntity.SignNum, exc.Message);
                }
            }
            else
            {
                msgError = MessageTerms.NotEqualsKiz(kizEntity.SignTID, tsdDocItem.Kiz);
            };
            return flag;
        }

        private bool StartWithIgnoreCase(string str1, string str2)
        {
            // A null on either side counts as no match instead of throwing.
            if (str1 == null || str2 == null) { return false; }
            return str1.StartsWith(str2, StringComparison.InvariantCultureIgnoreCase);
        }

        private void Notify(string header, string msg, NotifyLevel level)
        {
            if (_notifyService != null)
            {
                _notifyService.AddNotify(header, msg, level);
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Returns null when Kiz, Barcode or TagId is missing, empty or not a string, or when
        /// reading any field throws. AddSessionAt then rejects the whole document.
        /// </summary>
        private TsdDocItem GetItem(DocumentItem documentItem)
        {
            TsdDocItem tsdDocItem = null;
            try
            {
                var tsdKiz = documentItem.GetField(_fieldIndexes.Kiz) as string;
                var tsdBarcode = documentItem.GetField(_fieldIndexes.Barcode) as string;
                var tsdTid = documentItem.GetField(_fieldIndexes.Tid) as string;
                var tsdTagId = documentItem.GetField(_fieldIndexes.TagId) as string;
                // A line without a product gets an empty name, which only affects the message
                // text.
                var productName = documentItem.Product != null ? documentItem.Product.Name : string.Empty;

                if (!string.IsNullOrEmpty(tsdKiz) && !string.IsNullOrEmpty(tsdBarcode) && !string.IsNullOrEmpty(tsdTagId))
                {
                    tsdDocItem = new TsdDocItem(tsdKiz, tsdBarcode, tsdTid, tsdTagId, productName);
                }
            }
            catch
            {
                tsdDocItem = null;
            }
            return tsdDocItem;
        }
    }
}
