using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// Settings screen.
    /// </summary>
    public interface ISettings : IView
    {
    }
}
