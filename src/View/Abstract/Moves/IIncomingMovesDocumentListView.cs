using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract.Moves
{
    /// <summary>
    /// List of the incoming shipments.
    /// </summary>
    public interface IIncomingMovesDocumentListView : IView
    {
    }
}
