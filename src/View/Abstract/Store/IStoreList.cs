using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract.Store
{
    /// <summary>
    /// List of the stores.
    /// </summary>
    public interface IStoreList : IView
    {
    }
}
