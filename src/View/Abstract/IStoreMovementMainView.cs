using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// Movements with their left menu.
    /// </summary>
    public interface IStoreMovementMainView : IView
    {
    }
}
