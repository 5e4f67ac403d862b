using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;

namespace Alnotor.RFID.KIZ.WPF.ViewModel
{
    public class MarkingDocumentsTsdViewModel : DialogViewModel<IMarkingDocumentsTsd>
    {
        public MarkingDocumentsTsdViewModel(IMarkingDocumentsTsd view, Services.IDatabase database)
            : base(view)
        {
            
        }
    }
}
