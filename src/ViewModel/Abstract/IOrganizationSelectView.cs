using Alnotor.RFID.KIZ.WPF.View.Abstract;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Abstract
{
    /// <summary>
    /// Picks a counterparty.
    /// </summary>
    public interface IOrganizationSelectView : IDialogView
    {
    }
}
