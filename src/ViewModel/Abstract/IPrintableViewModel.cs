/*
 * Mirrors IPrintableView at the view-model level with one parameterless Print method.
 */
namespace Alnotor.RFID.KIZ.WPF.ViewModel.Abstract
{
    public interface IPrintableViewModel
    {
        void Print();
    }
}
