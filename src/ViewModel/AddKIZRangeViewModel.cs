/*
 * Backs the dialog for adding a range of KIZ codes. A bound command passes each scanned barcode
 * straight to the view's InsertBarcode, and ScanerTimeOut exposes the timeout kept in the shared
 * KIZSettings instance.
 */
namespace Alnotor.RFID.KIZ.WPF.ViewModel
{
    using System.Waf.Applications;

    using Alnotor.RFID.KIZ.WPF.View.Abstract;
    using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;

    using GalaSoft.MvvmLight.Command;

    public class AddKIZRangeViewModel : DialogViewModel<IAddKIZRange>
    {
        public AddKIZRangeViewModel(IAddKIZRange view) : base(view)
        {
            this.NewBarcodeCommand = new RelayCommand<string>(this.NewBarcode);
        }

        #region Commands
        private System.Windows.Input.ICommand _newBarcodeCommand;

        public System.Windows.Input.ICommand NewBarcodeCommand
        {
            get
            {
                return this._newBarcodeCommand;
            }
            private set
            {
                if (object.Equals(this._newBarcodeCommand, value))
                {
                    return;
                }

                this._newBarcodeCommand = value;
                this.RaisePropertyChanged("NewBarcodeCommand");
            }
        }
        #endregion

        internal void ShowDialog(object parent)
        {
            this.ViewCore.ShowDialog(parent);
        }

        /// <summary>
        /// The view keeps the inserted barcodes and this model stores or checks nothing, so a null
        /// or empty barcode is passed on as it is.
        /// </summary>
        private void NewBarcode(string barcode)
        {
            this.ViewCore.InsertBarcode(barcode);
        }

        /// <summary>
        /// Read from settings on every get, so a changed setting shows on the next read, but no
        /// change notification is raised for it.
        /// </summary>
        public int ScanerTimeOut
        {
            get { return KIZSettings.Instance.ScanerTimeOut; }
        }
    }
}
