/*
 * Base dialog contract: ShowDialog with an owner returns a nullable result, and Closed is the
 * event for observing closing.
 */
using System;
using System.IO.Ports;
using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    public interface IDialogView : IView
    {
        bool? ShowDialog(object owner);
        void Close();

        bool? DialogResult { get; set; }

        event EventHandler Closed;
    }
}
