using Alnotor.RFID.KIZ.WPF.View.Abstract;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract.Store
{
    /// <summary>
    /// Dialog for a new or edited store.
    /// </summary>
    public interface IStoreAddView : IDialogView
    {
    }
}
