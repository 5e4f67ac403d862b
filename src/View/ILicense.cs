using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.View
{
    /// <summary>
    /// Licence screen.
    /// </summary>
    public interface ILicense : IView
    {
    }
}
