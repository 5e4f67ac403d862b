/*
 * Exposes a System.Waf IView through a single read-only property.
 */
using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Sales
{
    public interface IChangeView
    {
        IView View { get; }
    }
}
