/*
 * View that hosts a child IDialogView inside itself and reports the child's nullable result
 * through a callback.
 */
using System;
using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    public interface IDialogHolder : IView
    {
        void ShowDialogInMe(IDialogView child, Action<bool?> result);
        void Close();

        bool? DialogResult { get; set; }
    }
}
