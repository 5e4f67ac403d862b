using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract.KIZ
{
    /// <summary>
    /// A reject document of unmarked KIZ.
    /// </summary>
    public interface IUnMarkingRejectDocumentView : IView
    {
    }
}
