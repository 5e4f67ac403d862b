/*
 * Dialog that adds a parameterless Show alongside the inherited ShowDialog with an owner.
 */
using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    public interface IWaiting : IDialogView
    {
        void Show();
    }
}
