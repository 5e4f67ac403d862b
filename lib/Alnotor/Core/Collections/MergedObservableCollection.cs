/*
 * Merges several sequences into one observable list: the constructor copies their items in source
 * order, and OnSourceChanged repeats later changes of sources that raise CollectionChanged, while
 * other sources stay as first read until a rebuild.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Alnotor.Core.Collections
{
    /// <summary>
    /// Элементы нескольких коллекций в одной. Изменения коллекций-источников, которые сообщают
    /// о них (INotifyCollectionChanged), повторяются в ней.
    /// </summary>
    public class MergedObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Kept so that Rebuild can read every source again.
        /// </summary>
        readonly IEnumerable<T>[] _sources;

        public MergedObservableCollection(params IEnumerable<T>[] sources)
            : base(sources.SelectMany(x => x))
        {
            _sources = sources;
            foreach (var source in sources.OfType<INotifyCollectionChanged>())
                source.CollectionChanged += OnSourceChanged;
        }

        void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Added items go to the end, so the order can drift from the sources; Remove drops the
            // first equal item, which may belong to another source.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (T item in e.NewItems)
                        Add(item);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (T item in e.OldItems)
                        Remove(item);
                    break;
                // A move inside a source leaves the merged content as it is.
                case NotifyCollectionChangedAction.Move:
                    break;
                default:
                    Rebuild();
                    break;
            }
        }

        /// <summary>
        /// Собирает элементы заново (замена или сброс в источнике).
        /// </summary>
        void Rebuild()
        {
            // Items is filled directly to avoid one event per item; a single Reset and the Count
            // and indexer notices follow.
            Items.Clear();
            foreach (var item in _sources.SelectMany(x => x))
                Items.Add(item);
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
