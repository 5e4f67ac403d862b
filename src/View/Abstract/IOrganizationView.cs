namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// Dialog for a new or edited counterparty.
    /// </summary>
    public interface IOrganizationView : IDialogView
    {
    }
}
