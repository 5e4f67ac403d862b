/*
 * Shown after an online GTIN exchange fails, this dialog lets the user export the affected models
 * to an Excel file for GS1. ShowDialog stores the models and the manual-exchange flag and blocks
 * on the view. SaveFileCommand asks for a path, passes the models to the GS1 Excel service and
 * then closes the dialog through Cancel.
 */
using System.Collections.Generic;
using System.Linq;
using System.Waf.Applications.Services;
using System.Windows.Input;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using GalaSoft.MvvmLight.Command;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs
{
    public class ProcessGtinOnlineBreakViewModel : DialogViewModel<IProcessGtinOnlineBreak>
    {
        readonly IFileDialogService _fileDialogService;
        readonly IGS1ExcelService _gs1ExcelService;
        private IEnumerable<DressModel> _models;
        private ICommand _saveFileCommand;
        private bool _showManualExchange;

        public ProcessGtinOnlineBreakViewModel(IProcessGtinOnlineBreak view, IFileDialogService fileDialogService, IGS1ExcelService gs1ExcelService) : base(view)
        {
            _fileDialogService = fileDialogService;
            _gs1ExcelService = gs1ExcelService;
            SaveFileCommand = new RelayCommand(SaveFile);
        }

        public void ShowDialog(object owner, IEnumerable<DressModel> models, bool showManualExchange)
        {
            _models = models;
            // The view binds to this flag, and the property raises a change notification when the
            // value differs from the current one.
            ShowManualExchange = showManualExchange;
            ViewCore.ShowDialog(owner);
        }

        #region Binding

        public ICommand SaveFileCommand
        {
            get { return _saveFileCommand; }
            private set
            {
                if (_saveFileCommand == value)
                    return;
                _saveFileCommand = value;
                RaisePropertyChanged(() => SaveFileCommand);
            }
        }

        public bool ShowManualExchange
        {
            get { return _showManualExchange; }
            set
            {
                if (_showManualExchange == value)
                    return;
                _showManualExchange = value;
                RaisePropertyChanged(() => ShowManualExchange);
            }
        }

        #endregion

        void SaveFile()
        {
            // The default name embeds the current time with the day before the month and the month
            // without a leading zero.
            string fileName = string.Format("Markirator_export_{0}.xlsx", System.DateTime.Now.ToString("yyyy_dd_M HH_mm_ss"));
            var res = _fileDialogService.ShowSaveFileDialog(new FileType("Файл Excel для GS1(*.xlsx)", ".xlsx"), fileName);
            // If the save dialog is cancelled, nothing is exported and this dialog stays open.
            if (res.IsValid)
            {
                // When ShowDialog was given null models, null is passed to SilentExport.
                _gs1ExcelService.SilentExport(_models?.ToList(), res.FileName);
                Cancel();
            }
        }
    }
}
