/*
 * Dialog view model that lists sync sessions from the database, each wrapped in a
 * GismKizSyncSessionDataModel, and opens the chosen one in GismKizSyncItemViewModel. The list is
 * built once in the constructor. ShowDialog shows the view through ShowAsTrainDialog with empty
 * callbacks, and SelectCommand acts on whatever SelectedDoc the view has bound.
 */
using System.Collections.Generic;
using System.Waf.Applications;
using System.Waf.Applications.Services;
using System.Windows;
using System.Windows.Input;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.DataModels;
using Alnotor.RFID.KIZ.WPF.Properties;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using GalaSoft.MvvmLight.Command;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs
{
    public class GismKizSyncSessionViewModel : DialogViewModel<IGismKizSyncSessionView>
    {
        private ICommand _selectCommand;
        private ICollection<GismKizSyncSessionDataModel> _docs;
        private GismKizSyncSessionDataModel _selectedDoc;
        private IGismKizSyncSessionView _view;
        private IDatabase _database;

        public GismKizSyncSessionViewModel(IGismKizSyncSessionView view, IDatabase database) : base(view)
        {
            SelectCommand = new RelayCommand(Select);
            _view = view;
            _database = database;
            // The WAF SynchronizingCollection mirrors the source collection's changes when the
            // source raises collection notifications, creating a new data model for each added
            // session. Docs therefore follows the database list without manual reloads.
            Docs = new SynchronizingCollection<GismKizSyncSessionDataModel, GismStokedMarkedKizSyncSession>(
                _database.GismStokedMarkedKizSyncSessions, d => new GismKizSyncSessionDataModel(d));
        }

        public ICommand SelectCommand
        {
            get { return _selectCommand; }
            set
            {
                if (_selectCommand == value)
                    return;
                _selectCommand = value;
                RaisePropertyChanged("SelectCommand");
            }
        }

        public ICollection<GismKizSyncSessionDataModel> Docs
        {
            get { return _docs; }
            private set
            {
                if (_docs == value)
                    return;
                _docs = value;
                RaisePropertyChanged("Docs");
            }
        }

        /// <summary>
        /// Bound to the view's current row and read by Select.
        /// </summary>
        public GismKizSyncSessionDataModel SelectedDoc
        {
            get { return _selectedDoc; }
            set
            {
                if (_selectedDoc == value)
                    return;
                _selectedDoc = value;
                RaisePropertyChanged("SelectedDoc");
            }
        }

        public void ShowDialog()
        {
            // Both callbacks are empty, so neither closing path does extra work here.
            ShowAsTrainDialog(ResultShowDialog, CancelShowDialog, "Документы синхронизации КИЗ");
        }

        private void ResultShowDialog()
        { }

        private void CancelShowDialog()
        { }

        /// <summary>
        /// With no selection the command does nothing; otherwise the selected row's session is
        /// opened as the main view.
        /// </summary>
        private void Select()
        {
            if (SelectedDoc != null)
                ViewModelLocator.Instance.GetInstance<GismKizSyncItemViewModel>().ShowAsMain(SelectedDoc.MarkedKizSyncSession);

        }
    }
}
