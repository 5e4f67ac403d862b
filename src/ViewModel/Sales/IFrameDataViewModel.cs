/*
 * Declares a data refresh and a validity check that returns a bool.
 */
namespace Alnotor.RFID.KIZ.WPF.ViewModel.Sales
{
    public interface IFrameDataViewModel
    {
        void RefreshData();

        bool IsValid();
    }
}
