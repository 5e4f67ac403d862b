using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// A movement document between stores.
    /// </summary>
    public interface IStoreMovement : IView
    {
    }
}
