/*
 * Wraps a view model of type T as a menu entry with a name, an Id, and selected and enabled flags,
 * and creates that view model only on demand. The first read of Instance resolves T from
 * ViewModelLocator and runs Action on it to set it up. Every later read runs Action again and, for
 * an IFrameDataViewModel, also calls RefreshData. View gives the view of that instance, and
 * IsValid checks the instance without creating it. Equality and hashing go only by Id, so two
 * entries with the same Id count as one in collections.
 */
using System;
using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Sales
{
    using ViewModel = System.Waf.Applications.ViewModel;

    public class FavoriteViewItemModel<T>: DataModel,IFavoriteViewItem where T : ViewModel
    {
        /// <summary>
        /// Stays null until GetInstance runs, unless an instance is passed to the four-argument
        /// constructor.
        /// </summary>
        private ViewModel _instance;
        private bool _isSelected;
        
        public FavoriteViewItemModel(string name, string id) : this(name, id,null, null)
        {
            
        }

        /// <summary>
        /// Chains to the four-argument constructor with no instance, then sets the enabled flag,
        /// which otherwise keeps its initializer value true.
        /// </summary>
        public FavoriteViewItemModel(string name, string id, Action<T> action, bool isEnabled = true)
            : this(name, id, action, null)
        {
            _isEnabled = isEnabled;
        }

        private bool _isEnabled = true;
        public FavoriteViewItemModel(string name, string id, Action<T> action, ViewModel instance)
        {
            Id = id;
            Name = name;
            Action = action;
            _instance = instance;
        }

        private Action<T> action;
        public Action<T> Action
        {
            get { return action; }
            set
            {
                if (action == value)
                {
                    return;
                }

                action = value;
                RaisePropertyChanged("Action");
            }
        }

        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                if (String.Equals(name, value, StringComparison.Ordinal))
                {
                    return;
                }

                name = value;
                RaisePropertyChanged("Name");
            }
        }

        public string Id { get; }

        public IView View
        {
            get
            {                
                // An IChangeView supplies its own View; any other view model's View is cast to
                // IView.
                var view = Instance as IChangeView;
                 if (view != null)
                {
                    return view.View;
                }
                return (IView)Instance?.View;
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if(_isSelected == value) return;
                _isSelected = value;

                RaisePropertyChanged("IsSelected");
                RaisePropertyChanged(() => IsSelected);
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled == value) return;
                _isEnabled = value;

                RaisePropertyChanged("IsEnabled");
                RaisePropertyChanged(() => IsEnabled);
            }
        }

        /// <summary>
        /// Asks the locator again and runs Action again even when an instance already exists.
        /// </summary>
        public void ReloadInstance()
        {
            GetInstance();            
        }

        public bool IsValid()
        {
            // A null or non-frame instance counts as valid, so an entry that was never opened
            // never blocks navigation.
            var frame = _instance as IFrameDataViewModel;
            if (frame == null)
            {
                return true;
            }

            return frame.IsValid();
        }

        public void RefreshInstance()
        {

            if (_instance != null)
            {
                var frame = _instance as IFrameDataViewModel;
                // Action runs on every refresh, not only on creation, so whatever it sets up is
                // applied again to the existing instance.
                Action?.Invoke((T)_instance);
                if (frame == null)
                {
                    return;
                }

                frame.RefreshData();               
                return;
            }

            GetInstance();
           
        }

        public ViewModel Instance
        {
            get
            {
                if (_instance != null)
                {
                    RefreshInstance();
                    return _instance;
                }
                GetInstance();
                return _instance;
            }
            private set
            {
                if (_instance == value)
                {
                    return;
                }

                _instance = value;
                RaisePropertyChanged("View");
                RaisePropertyChanged("Instance");
            }
        }

        private void GetInstance()
        {
            var instance = ViewModelLocator.Instance.GetInstance<T>();
            // Action sets up the instance before it is stored, and only View is announced as
            // changed.
            Action?.Invoke(instance);
            _instance = instance;
            RaisePropertyChanged(() => View);
        }

        public override bool Equals(object obj)
        {
            var favoriteCast = obj as IFavoriteViewItem;
            // Example: an entry with Id "42" equals any IFavoriteViewItem with Id "42", whatever
            // its name or T.
            if (favoriteCast != null && favoriteCast.Id == Id) return true;
            return false;
        }

        public override int GetHashCode()
        {
            // Null and empty Ids both hash to 0; equal Ids always give equal hashes, as Equals
            // requires.
            if (!string.IsNullOrEmpty(Id))
                return Id.GetHashCode();
            return 0;
        }
    }
}
