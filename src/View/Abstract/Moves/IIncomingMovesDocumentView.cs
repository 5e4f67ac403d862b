using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract.Moves
{
    /// <summary>
    /// An incoming shipment.
    /// </summary>
    public interface IIncomingMovesDocumentView : IView
    {
    }
}
