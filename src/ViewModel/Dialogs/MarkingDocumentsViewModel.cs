/*
 * Dialog view model that lists marking sessions and lets the user open, add or delete them. Each
 * session from the database is wrapped into a DocExchangeDataModel through a
 * SynchronizingCollection exposed as Docs. Adding or deleting changes the MarkingSessions set,
 * saves, then rebuilds that wrapper collection. Opening hands the selected session to
 * MarkingPositionsViewModel, and deletion is offered only for a selected session with no rows.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.DataModels;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Marking;
using GalaSoft.MvvmLight.Command;
using System.Waf.Applications;
using System.Waf.Applications.Services;
using Alnotor.Core;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs
{
	public class MarkingDocumentsViewModel : DialogViewModel<IMarkingDocuments>
	{
		private DocExchangeDataModel _selectedDoc;

		private ICommand selectCommand;
		private ICommand addSessionCommand;

		private ICommand deleteSelectedSessionCommand;

		private SynchronizingCollection<DocExchangeDataModel, MarkingSession> _docs;

		private IDatabase _database;

		public MarkingDocumentsViewModel(IMarkingDocuments view, IDatabase database) : base(view){
			_database = database;
			// Docs is filled before construction ends.
			UpdateDocs();
			SelectCommand = new RelayCommand<DocExchangeDataModel>(ViewSelected);
			AddSessionCommand = new RelayCommand(AddSession);
			DeleteSelectedSessionCommand = new RelayCommand(DeleteSelectedSession, CanDelete);		
		}

		/// <summary>
		/// Returns false with nothing selected or no Document behind the selection; otherwise true
		/// only when RowCount is 0, so a session with 3 rows cannot be deleted.
		/// </summary>
		bool CanDelete()
		{
			if (SelectedDoc == null)
				return false;
			if (SelectedDoc.Document == null)
				return false;

			return SelectedDoc.Document.RowCount == 0;
		}

		void UpdateDocs()
		{
			// Builds a new collection on every call; each MarkingSession is wrapped with null for
			// the other two DocExchangeDataModel arguments.
			_docs = new SynchronizingCollection<DocExchangeDataModel, MarkingSession>(_database.MarkingSessions, d => new DocExchangeDataModel(d, null, null));
		}

		public DocExchangeDataModel SelectedDoc
		{
			get { return _selectedDoc; }
			set
			{
				if (Equals(_selectedDoc, value))
					return;
				_selectedDoc = value;
				RaisePropertyChanged("SelectedDoc");
			}
		}

		public ICommand SelectCommand
		{
			get { return selectCommand; }
			set
			{
				if (Equals(selectCommand, value))
					return;
				selectCommand = value;
				RaisePropertyChanged("SelectCommand");
			}
		}

		public ICommand AddSessionCommand
		{
			get { return addSessionCommand; }
			set
			{
				if (Equals(addSessionCommand, value))
					return;
				addSessionCommand = value;
				RaisePropertyChanged("AddSessionCommand");
			}
		}

		public ICommand DeleteSelectedSessionCommand
		{
			get { return deleteSelectedSessionCommand; }
			set
			{
				if (Equals(deleteSelectedSessionCommand, value))
					return;
				deleteSelectedSessionCommand = value;
				RaisePropertyChanged("DeleteSelectedSessionCommand");
			}
		}

		public IEnumerable<DocExchangeDataModel> Docs { get { return _docs; } }

		internal void ShowDialog()
		{
			ShowAsTrainDialog(null, null, "Документы маркировки");
		}

		private void ViewSelected(DocExchangeDataModel obj)
		{
			// The type test guards the cast below; a selected item wrapping any other document
			// type is ignored.
			if (obj != null && obj.Document is MarkingSession)
			{
				ViewModelLocator.Instance.GetInstance<MarkingPositionsViewModel>()
					.ShowAsMain((MarkingSession)obj.Document);
			}
		}

		private void AddSession()
		{
			MarkingSession session = new MarkingSession();
			_database.MarkingSessions.Add(session);
			// The new session is saved before the list is rebuilt, so the rebuilt Docs reflects
			// the stored set.
			Save();
			UpdateDocs();

		}

		private void Save()
		{
			_database.SaveChangeAndRejectInvalidChanges(true, false);
		}

		private void DeleteSelectedSession()
		{
			// These null checks repeat the first two tests of CanDelete; the RowCount rule is
			// applied only through the command's CanExecute.
			if (SelectedDoc != null)
			{
				var session = SelectedDoc.Document as MarkingSession;
				if (session != null)
				{
					_database.MarkingSessions.Remove(session);
					Save();
					UpdateDocs();
				}
			}
		}
	}
}
