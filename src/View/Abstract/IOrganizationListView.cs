using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// List of the counterparties.
    /// </summary>
    public interface IOrganizationListView : IView
    {
    }
}
