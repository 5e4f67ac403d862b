using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Alnotor.RFID.KIZ.WPF.Helpers
{
    /// <summary>
    /// An observable collection that takes many items at once and tells its listeners with one
    /// Reset notification instead of one per item.
    /// </summary>
    public class ExtendedObservableCollection<T> : ObservableCollection<T>
    {
        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
                Items.Add(item);
            OnReset();
        }

        /// <summary>
        /// Clears the collection and fills it with the items, with one notification.
        /// </summary>
        public void ReplaceRange(IEnumerable<T> items)
        {
            // The items are copied first, so a query over this collection itself still works.
            var newItems = new List<T>(items);
            Items.Clear();
            foreach (var item in newItems)
                Items.Add(item);
            OnReset();
        }

        private void OnReset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
