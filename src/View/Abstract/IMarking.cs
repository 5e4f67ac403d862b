/*
 * Printable marking dialog that redeclares Closed, hiding the IDialogView event of the same name.
 * It also offers a yes/no prompt with named hyperlinks.
 */
using System;
using System.IO.Ports;
using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    public interface IMarking : IDialogView, IPrintableView
    {
        event EventHandler Closed;
        bool YesNoHyperlinkMessageBox(string message, params System.Collections.Generic.KeyValuePair<string, string>[] links);
    }
}
