using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// Start screen of the shell.
    /// </summary>
    public interface IStartScreen : IView
    {
    }
}
