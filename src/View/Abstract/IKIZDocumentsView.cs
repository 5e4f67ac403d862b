using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// KIZ documents with their left menu.
    /// </summary>
    public interface IKIZDocumentsView : IView
    {
    }
}
