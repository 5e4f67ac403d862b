/*
 * Fills in ObjectId on stored Markirovka exchange documents from ticket XML files in the GISM
 * exchange folder, as a migration step that runs after data has loaded. Up does nothing.
 * UpAfterLoading turns off the GISMAutoExchange setting and reads each *Ticket*.xml file. When a
 * ticket's result holds a success object_id, it copies that id onto the document whose Session_ui
 * matches the ticket's session_ui attribute.
 */
namespace Alnotor.RFID.KIZ.WPF.AppMigrations
{
    using System;
    using System.IO;
    using System.Linq;
    using Alnotor.Core;
    using Alnotor.RFID.KIZ.DB;
    using Alnotor.RFID.KIZ.WPF.Services;
    using Alnotor.RFID.KIZ.WPF.ViewModel;
    using System.Xml.Linq;

    public class _5_SetObjectIdAtMarkirovkaExchangeDocuments : IAppMigration
    {
        public void Up()
        {
        }

        public void UpAfterLoading()
        {
            // The current GISMAutoExchange value is kept in autoSave so it can be written back
            // after the scan; the setting stays false in between.
            bool autoSave = Alnotor.Core.ConfigBase<KIZSettings>.Instance.GISMAutoExchange;
            Alnotor.Core.ConfigBase<KIZSettings>.Instance.GISMAutoExchange = false;
            var database = ViewModelLocator.Instance.Database;
            // One in-memory snapshot of the documents is searched for every ticket.
            var markExchangeDocuments = database.MarkirovkaExchangeDocuments.ToList();

            var exchangePath = KIZApp.Instance.GISMExchangeFolder;
            if (Directory.Exists(exchangePath))
            {
                foreach (var fileName in Directory.GetFiles(exchangePath, "*Ticket*.xml"))
                {
                    try
                    {
                        bool fNeedSave = false;
                        var doc = XDocument.Load(fileName);
                        var node = doc.Descendants("result").FirstOrDefault();
                        if (node != null)
                        {
                            var successNode = node.Element("success");
                            if (successNode != null)
                            {
                                var objectIdNode = successNode.Element("object_id");
                                if (objectIdNode != null)
                                {
                                    // The explicit int cast throws if the element text is not an
                                    // integer. That exception, like any other raised while
                                    // handling this file, goes to the catch below, and only this
                                    // ticket is skipped.
                                    int objectId = (int) objectIdNode;

                                    string sessionUi = node.Attribute("session_ui").Value;


                                    // Example: a session_ui of "ab12" matches a document whose
                                    // Session_ui is "AB12", because the comparison ignores case.
                                    // If no document matches, the ticket changes nothing.
                                    var mExchangeDoc = markExchangeDocuments.FirstOrDefault(x => x.Session_ui.Equals(sessionUi, StringComparison.InvariantCultureIgnoreCase));
                                    if (mExchangeDoc != null)
                                    {
                                        fNeedSave = true;
                                        mExchangeDoc.ObjectId = objectId;
                                    }
                                }
                            }
                        }

                        // Changes are saved once per matching ticket, so a failure on one file is
                        // logged and the loop moves on to the next file.
                        if (fNeedSave)
                            database.SaveChanges();

                    }
                    catch (Exception exc)
                    {
                        KIZApp.Instance.Log.Write("SetObjectIdAtMarkirovkaExchangeDocuments", exc);
                    }
                }
            }
            Alnotor.Core.ConfigBase<KIZSettings>.Instance.GISMAutoExchange = autoSave;
        }
    }
}
