using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// List of the rejects of unmarked KIZ.
    /// </summary>
    public interface IUnMarkinRejectView : IView
    {
    }
}
