/*
 * Favorite entry pairing a renamable name and a read-only id with a System.Waf view model and
 * view. It also holds a selection flag, refresh and reload operations, and a validity check.
 */
using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Sales
{
    public interface IFavoriteViewItem 
    {
        string Name { get; set; }

        string Id { get; }

        System.Waf.Applications.ViewModel Instance { get; }

        IView View { get; }

        bool IsSelected { get; set; }

        void RefreshInstance();

        void ReloadInstance();

        bool IsValid();
    }
}
