/*
 * Feeds a sequence of sale positions to a dialog view and opens it with a given title. ShowAsMain
 * sets List first, so the change notification reaches the bindings before ShowAsTrainDialog shows
 * the view.
 */
using System.Collections.Generic;

using Alnotor.RFID.KIZ.DB.Sales;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Sales
{
    public class SalesPositionsViewModel : DialogViewModel<ISalesPositionsView>
    {
        private IEnumerable<SalePosition> _list;

        public IEnumerable<SalePosition> List
        {
            get { return _list; }
            private set
            {
                // Reference comparison: passing the same collection again raises no notification.
                if (_list == value)
                    return;
                _list = value;
                RaisePropertyChanged("List");
            }
        }

        public SalesPositionsViewModel(ISalesPositionsView view)
            : base(view)
        {
        }

        public void ShowAsMain(ICollection<SalePosition> items, string title)
        {
            List = items;
            ShowAsTrainDialog(null, title: title);
        }
    }
}
