/*
 * Dialog carrying a readable and writable Password string.
 */
using System.IO.Ports;
using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    public interface ISettingsWizard : IDialogView
    {
        string Password { get; set; }
    }
}
