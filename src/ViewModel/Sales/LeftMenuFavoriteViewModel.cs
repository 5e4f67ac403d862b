/*
 * Keeps three bound lists of menu entries for a left-hand menu: main items, a recent list capped
 * at five and a favorites list capped at six. Select is called when an item is opened: it reorders
 * the recent list or adds the item to it, then marks the matching entries in all three lists as
 * selected. The relay commands bound in the view move items between lists, and a recent entry can
 * be dropped. Because IsFavoriteVisible and IsRecentVisible are computed from counts, each method
 * that changes a list raises them by hand.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract.Sales;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using GalaSoft.MvvmLight.Command;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Sales
{
    public class LeftMenuFavoriteViewModel : ViewModelBase<ILeftMenuFavoriteView>
    {
        public LeftMenuFavoriteViewModel(ILeftMenuFavoriteView favoriteView) : base(favoriteView)
        {
            // Commands are created before the collections, and all three lists start empty, so
            // both visibility flags read false until items are added.
            InitCommands();
            MainItems = new ObservableCollection<IFavoriteViewItem>();
            RecentItems = new ObservableCollection<IFavoriteViewItem>();
            FavoriteItems = new ObservableCollection<IFavoriteViewItem>();
        }

        private void InitCommands()
        {
            FavoriteCommand = new RelayCommand<IFavoriteViewItem>(Favorite);
            FavoriteRemoveCommand = new RelayCommand<IFavoriteViewItem>(FavoriteRemove);
            RecentRemoveCommand = new RelayCommand<IFavoriteViewItem>(RecentRemove);
        }       
        
        private RelayCommand<IFavoriteViewItem> favoriteRemoveCommand;

        public RelayCommand<IFavoriteViewItem> FavoriteRemoveCommand
        {
            get { return favoriteRemoveCommand; }
            set
            {
                if (favoriteRemoveCommand == value)
                    return;

                favoriteRemoveCommand = value;
                RaisePropertyChanged(() => FavoriteRemoveCommand);
            }
        }

        private RelayCommand<IFavoriteViewItem> recentRemoveCommand;

        public RelayCommand<IFavoriteViewItem> RecentRemoveCommand
        {
            get { return recentRemoveCommand; }
            set
            {
                if (recentRemoveCommand == value)
                    return;

                recentRemoveCommand = value;
                RaisePropertyChanged(() => RecentRemoveCommand);
            }
        }

        private RelayCommand<IFavoriteViewItem> favoriteCommand;

        public RelayCommand<IFavoriteViewItem> FavoriteCommand
        {
            get { return favoriteCommand; }
            set
            {
                if (favoriteCommand == value)
                    return;

                favoriteCommand = value;
                RaisePropertyChanged(() => FavoriteCommand);
            }
        }
        
        private RelayCommand<IFavoriteViewItem> selectCommand;

        public RelayCommand<IFavoriteViewItem> SelectCommand
        {
            get { return selectCommand; }
            set
            {
                if (selectCommand == value)
                    return;

                selectCommand = value;
                RaisePropertyChanged(() => SelectCommand);
            }
        }


        private ObservableCollection<IFavoriteViewItem> mainItems;

        public ObservableCollection<IFavoriteViewItem> MainItems
        {
            get { return mainItems; }
            set
            {
                if (mainItems == value)
                    return;

                mainItems = value;
                RaisePropertyChanged(()=>MainItems);
            }
        }


        private ObservableCollection<IFavoriteViewItem> recentItems;

        public ObservableCollection<IFavoriteViewItem> RecentItems
        {
            get { return recentItems; }
            set
            {
                if (recentItems == value)
                    return;

                recentItems = value;

                // IsRecentVisible reads RecentItems.Count, so replacing the list can change it and
                // it is raised together with the list.
                RaisePropertyChanged(() => IsRecentVisible);
                RaisePropertyChanged(()=>RecentItems);
            }
        }

        private ObservableCollection<IFavoriteViewItem> favoriteItems;

        public ObservableCollection<IFavoriteViewItem> FavoriteItems
        {
            get { return favoriteItems; }
            set
            {
                if (favoriteItems == value)
                    return;

                favoriteItems = value;

                RaisePropertyChanged(() => IsFavoriteVisible);
                RaisePropertyChanged(() => FavoriteItems);
            }
        }

        /// <summary>
        /// Derived from the list count, so it raises no notification itself; code that changes
        /// FavoriteItems raises it explicitly.
        /// </summary>
        public bool IsFavoriteVisible
        {
            get { return FavoriteItems.Count > 0; }
        }

        public bool IsRecentVisible
        {
            get { return RecentItems.Count > 0; }
        }

        private void FavoriteRemove(IFavoriteViewItem obj)
        {
            // Unpinning does not discard the item: it goes to the front of the recent list, which
            // may push out the oldest recent entry.
            FavoriteItems.Remove(obj);
            AddRecent(obj);
            RaisePropertyChanged(() => IsFavoriteVisible);
        }

        private void RecentRemove(IFavoriteViewItem obj)
        {
            RecentItems.Remove(obj);
            RaisePropertyChanged(() => IsRecentVisible);
        }

        public void Remove(string id)
        {
            // Matches by Id and removes only the first matching entry from each list; an Id found
            // in none of them changes nothing but still re-raises both flags.
            var main = MainItems.FirstOrDefault(x => x.Id == id);
            if (main != null)
                MainItems.Remove(main);
            var recent = RecentItems.FirstOrDefault(x => x.Id == id);
            if (recent != null)
                RecentItems.Remove(recent);
            var fav = FavoriteItems.FirstOrDefault(x => x.Id == id);
            if (fav != null)
                FavoriteItems.Remove(fav);
            RaisePropertyChanged(() => IsRecentVisible);
            RaisePropertyChanged(() => IsFavoriteVisible);
        }

        /// <summary>
        /// Works by the object itself rather than by Id.
        /// </summary>
        public void Remove(IFavoriteViewItem first)
        {
            // Collection.Remove compares with Equals, takes out only the first equal entry in each
            // list and returns false rather than failing when nothing matches.
            MainItems.Remove(first);
            RecentItems.Remove(first);
            FavoriteItems.Remove(first);
            RaisePropertyChanged(() => IsRecentVisible);
            RaisePropertyChanged(() => IsFavoriteVisible);
        }

        public void Select(IFavoriteViewItem first)
        {
            // A null item is ignored and the current selection stays as it was.
            if (first == null)
                return;

            // Items already in main or favorites keep their place; for a favorite, the stored
            // entry equal to first takes first's Name, so the menu shows the current name.
            if (MainItems.Contains(first) || FavoriteItems.Contains(first))
            {
                if (FavoriteItems.Contains(first))
                {
                    FavoriteItems[FavoriteItems.IndexOf(first)].Name = first.Name;
                }
            }
            else if (RecentItems.Contains(first))
            {
                // A recent item is moved to the top rather than inserted again, so it appears only
                // once; with recents A, B, C, selecting C gives C, A, B.
                RecentItems.Move(RecentItems.IndexOf(first), 0);
                RecentItems[0].Name = first.Name;
            }
            else
            {
                // An item found in no list enters the recent list at the front through AddRecent,
                // which trims the list to five.
                AddRecent(first);
                RaisePropertyChanged(() => IsRecentVisible);
            }

            // Selection flags are set in every list by Equals, so an item listed in more than one
            // place is highlighted in each, and all other entries are cleared.
            foreach (var item in MainItems)
            {
                item.IsSelected = item.Equals(first);
            }

            foreach (var item in RecentItems)
            {
                item.IsSelected = item.Equals(first);
            }

            foreach (var item in FavoriteItems)
            {
                item.IsSelected = item.Equals(first);
            }
        }

        private void AddRecent(IFavoriteViewItem first)
        {
            // Newest first: with five entries, inserting a sixth makes six, and the last, oldest
            // one is then removed, leaving five.
            RecentItems.Insert(0, first);
            if (RecentItems.Count > 5)
                RecentItems.RemoveAt(RecentItems.Count - 1);

            RaisePropertyChanged(() => IsRecentVisible);
        }

        private void Favorite(IFavoriteViewItem obj)
        {
            // Pinning is skipped when the item is already a favorite or six favorites exist;
            // otherwise it leaves the recent list and is appended to the end of favorites.
            if(FavoriteItems.Contains(obj) || FavoriteItems.Count >= 6)
                return;

            if(RecentItems.Contains(obj))
                RecentItems.Remove(obj);

            FavoriteItems.Add(obj);
            RaisePropertyChanged(() => IsFavoriteVisible);
            RaisePropertyChanged(() => IsRecentVisible);
        }
    }
}
