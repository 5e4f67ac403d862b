/*
 * Shows the GS1 exchange tasks stored in the database in a dialog. Show wraps each task in a
 * Gs1TaskViewModel, keeps the list, then opens the view, whose bindings read it through Tasks.
 * SelectTask holds the row chosen in the view.
 */
using System.Collections.Generic;
using System.Linq;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;

namespace Alnotor.RFID.KIZ.WPF.ViewModel
{
    public class Gs1TaskExchangeViewModel : DialogViewModel<IGS1TaskExchangeView>
    {
        #region Fields

        /// <summary>
        /// This is null until Show runs. Tasks returns it as is and raises no change event, so it
        /// has to be filled before the dialog opens.
        /// </summary>
        public List<Gs1TaskViewModel> _tasks;
        private Gs1TaskViewModel _selectTask;
        
        private Services.IDatabase _database;
        private Services.IGS1ExchangeService _exService;

        #endregion
        #region Constructor

        public Gs1TaskExchangeViewModel(IGS1TaskExchangeView view, Services.IDatabase database, Services.IGS1ExchangeService exService)
            :base(view)
        {
            _database = database;
            _exService = exService;
        }

        #endregion

        #region Properties

        public IEnumerable<Gs1TaskViewModel> Tasks
        {
            get
            {
                return _tasks;
            }
        }

        public Gs1TaskViewModel SelectTask
        {
            get { return _selectTask; }
            set { 
                if (_selectTask == value)
                    return;
                _selectTask = value;
                RaisePropertyChanged("SelectTask");
            }
        }

        #endregion

        #region Public methods

        public void Show()
        {
            // AsEnumerable moves to in-memory LINQ before the projection, so the view-model
            // constructor runs per task instead of being translated into a query. Each call
            // replaces the list with a fresh snapshot.
            _tasks = _database.GS1ExchangeTasks
                .AsEnumerable()
                .Select(t => new Gs1TaskViewModel(t))
                .ToList();

            ShowAsTrainDialog(null, null, "Задания обмена с GS1");
        }

        #endregion
    }
}
