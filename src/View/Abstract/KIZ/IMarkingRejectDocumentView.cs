using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract.KIZ
{
    /// <summary>
    /// A write-off document of marked KIZ.
    /// </summary>
    public interface IMarkingRejectDocumentView : IView
    {
    }
}
