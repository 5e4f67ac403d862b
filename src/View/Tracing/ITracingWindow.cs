/*
 * Dialog that receives change items grouped by transaction, where each group's key is the
 * ChangeTransaction its items belong to.
 */
using System.Collections.Generic;
using System.Linq;
using Alnotor.RFID.KIZ.DB.LogTracker;
using Alnotor.RFID.KIZ.WPF.View.Abstract;

namespace Alnotor.RFID.KIZ.WPF.View.Tracing
{
    public interface ITracingWindow : IDialogView
    {
        void Process(IEnumerable<IGrouping<ChangeTransaction, ChangeItem>> itemsByTransactions);
    }
}
