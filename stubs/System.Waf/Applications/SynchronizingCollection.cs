/*
 * Stand-in for WAF's System.Waf.Applications.SynchronizingCollection<T, TOriginal>: a read-only
 * observable list that holds one item made by the factory for each item of the original collection,
 * in the same order. When the original raises CollectionChanged, the same change is made here (an
 * added original gets a new item, a removed one loses its item, a reset rebuilds the list), and this
 * collection raises the change in turn. The original is listened to through a weak reference, so a
 * long-lived original does not keep its short-lived wrappers alive.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace System.Waf.Applications
{
    /// <summary>
    /// A list of items mapped from an original collection and kept in step with it.
    /// </summary>
    public class SynchronizingCollection<T, TOriginal> : ReadOnlyObservableCollection<T>
    {
        private readonly IEnumerable<TOriginal> originalCollection;
        private readonly Func<TOriginal, T> factory;

        public SynchronizingCollection(IEnumerable<TOriginal> originalCollection, Func<TOriginal, T> factory)
            : base(new ObservableCollection<T>())
        {
            this.originalCollection = originalCollection;
            this.factory = factory;
            Rebuild();

            if (originalCollection is INotifyCollectionChanged observable)
            {
                new WeakListener(observable, this);
            }
        }

        /// <summary>
        /// Raised after every change of the list (the base class keeps this event protected).
        /// </summary>
        public new event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add { base.CollectionChanged += value; }
            remove { base.CollectionChanged -= value; }
        }

        private ObservableCollection<T> InnerItems
        {
            get { return (ObservableCollection<T>)Items; }
        }

        private void OnOriginalCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // A change without an index cannot be placed, so the list is built again.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add when e.NewStartingIndex >= 0:
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        InnerItems.Insert(e.NewStartingIndex + i, factory((TOriginal)e.NewItems[i]));
                    }
                    break;
                case NotifyCollectionChangedAction.Remove when e.OldStartingIndex >= 0:
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        InnerItems.RemoveAt(e.OldStartingIndex);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace when e.NewStartingIndex >= 0:
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        InnerItems[e.NewStartingIndex + i] = factory((TOriginal)e.NewItems[i]);
                    }
                    break;
                case NotifyCollectionChangedAction.Move when e.OldStartingIndex >= 0 && e.NewStartingIndex >= 0 && e.OldItems.Count == 1:
                    InnerItems.Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;
                default:
                    Rebuild();
                    break;
            }
        }

        private void Rebuild()
        {
            InnerItems.Clear();
            foreach (T item in originalCollection.Select(factory).ToList())
            {
                InnerItems.Add(item);
            }
        }

        /// <summary>
        /// Forwards the original's changes while the collection is alive, and unsubscribes at the
        /// first change after it has been collected.
        /// </summary>
        private sealed class WeakListener
        {
            private readonly INotifyCollectionChanged source;
            private readonly WeakReference<SynchronizingCollection<T, TOriginal>> target;

            public WeakListener(INotifyCollectionChanged source, SynchronizingCollection<T, TOriginal> collection)
            {
                this.source = source;
                target = new WeakReference<SynchronizingCollection<T, TOriginal>>(collection);
                source.CollectionChanged += OnCollectionChanged;
            }

            private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                if (target.TryGetTarget(out SynchronizingCollection<T, TOriginal> collection))
                {
                    collection.OnOriginalCollectionChanged(e);
                }
                else
                {
                    source.CollectionChanged -= OnCollectionChanged;
                }
            }
        }
    }
}
