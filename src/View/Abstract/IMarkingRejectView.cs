using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// List of the write-offs of marked KIZ.
    /// </summary>
    public interface IMarkingRejectView : IView
    {
    }
}
