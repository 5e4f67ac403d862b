/*
 * Backs a tracing dialog that looks up change-log entries for one entity id and type. The search
 * command queries the log tracker context and hands the entries, grouped by parent, to the view's
 * Process method.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using Alnotor.RFID.KIZ.DB.LogTracker;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using Alnotor.RFID.KIZ.WPF.View.Tracing;
using Alnotor.RFID.KIZ.WPF.Services;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Tracing
{
	public class TracingWindowViewModel : DialogViewModel<ITracingWindow>
	{
		public TracingWindowViewModel (ITracingWindow view, IDatabase database) :
			base (view)
		{
			_database = database;
		}

		public void Show ()
		{
			ViewCore.ShowDialog (null);
		}

		public int Id
		{
			get {
				return _id;
			}
			set
			{
				if (_id == value) {
					return;
				}
				_id = value;
				RaisePropertyChanged ("Id");
			}
		}

		public string Type
		{
			get {
				return _type;
			}
			set
			{
				if (string.Equals(_type, value))
				{
					return;
				}
				_type = value;
				// SearchCommand builds a new command on every read, so raising this change makes
				// bindings fetch a fresh one after Type changes.
				RaisePropertyChanged ("SearchCommand");
				RaisePropertyChanged ("Type");
			}
		}

		public ICommand SearchCommand {
			get {
				return new RelayCommand (Search);
			}
		}

		void Search ()
		{
			using (var loggerContext =_database.CreateLogTrackerContext())
			{
				// Id is filtered in the database query; the case-insensitive type match runs in
				// memory after ToList, while the context is still open.
				var itemsData = loggerContext.ChangeItems
					.Include(x=>x.Parent)
						.Include(x=>x.ChangeItemProperties)
						.Where(x=>x.EntityId == Id).ToList().Where(x=>x.EntityType.ContainsIgnoreCase (Type)).GroupBy(x=>x.Parent);

				ViewCore.Process(itemsData);
			}
		}

		readonly IDatabase _database;

		int _id;
		string _type;
	}
}
