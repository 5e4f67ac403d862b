/*
 * Every write passes through Change and OnDispatcher: it is queued to the dispatcher thread, run
 * there under the source's SyncRoot, and the calling thread waits for it. Results such as Remove's
 * bool or IList.Add's index are therefore known on return. Reads skip the dispatcher and only take
 * the same lock on the caller's thread. Events from the source are re-raised with this wrapper as
 * the sender.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Threading;

namespace Alnotor.WPF.Collections
{
    /// <summary>
    /// Обёртка над коллекцией, к которой привязан интерфейс. Изменения отправляются в поток
    /// диспетчера (WPF не допускает изменений привязанной коллекции из других потоков), чтение
    /// идёт под блокировкой коллекции, перебор - по снимку. Уведомления коллекции передаются
    /// дальше в потоке диспетчера; на них обёртка подписывается, только пока у неё самой есть
    /// подписчики, так что обёртки, созданные для одного запроса, не остаются в памяти.
    /// </summary>
    public class SyncCollection<T> : ISyncCollection<T>, IList
    {
        readonly Collection<T> _source;
        readonly Dispatcher _dispatcher;
        /// <summary>
        /// This is the source's own SyncRoot, which ICollection.SyncRoot also returns, so outside
        /// code that locks it is ordered with the reads and writes here.
        /// </summary>
        readonly object _sync;
        /// <summary>
        /// Handler lists have their own lock, so subscribing does not wait for list reads or
        /// writes.
        /// </summary>
        readonly object _handlersSync = new object();
        NotifyCollectionChangedEventHandler _collectionChanged;
        PropertyChangedEventHandler _propertyChanged;

        public SyncCollection(Collection<T> source, Dispatcher dispatcher)
        {
            _source = source;
            _dispatcher = dispatcher;
            _sync = ((ICollection)source).SyncRoot;
        }

        #region events

        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add
            {
                lock (_handlersSync)
                {
                    // The source is hooked on the first handler and unhooked once the list is
                    // empty again; a source without INotifyCollectionChanged never raises this
                    // event.
                    if (_collectionChanged == null && _source is INotifyCollectionChanged source)
                        source.CollectionChanged += OnSourceCollectionChanged;
                    _collectionChanged += value;
                }
            }
            remove
            {
                lock (_handlersSync)
                {
                    _collectionChanged -= value;
                    if (_collectionChanged == null && _source is INotifyCollectionChanged source)
                        source.CollectionChanged -= OnSourceCollectionChanged;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                lock (_handlersSync)
                {
                    if (_propertyChanged == null && _source is INotifyPropertyChanged source)
                        source.PropertyChanged += OnSourcePropertyChanged;
                    _propertyChanged += value;
                }
            }
            remove
            {
                lock (_handlersSync)
                {
                    _propertyChanged -= value;
                    if (_propertyChanged == null && _source is INotifyPropertyChanged source)
                        source.PropertyChanged -= OnSourcePropertyChanged;
                }
            }
        }

        void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The handler list is read when the action runs on the dispatcher, so a handler
            // removed after the source raised the event is not called. The source's event args,
            // indexes included, are passed on unchanged.
            OnDispatcher(() => _collectionChanged?.Invoke(this, e));
        }

        void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnDispatcher(() => _propertyChanged?.Invoke(this, e));
        }

        #endregion

        /// <summary>
        /// Выполняет действие в потоке диспетчера (сразу, если это он и есть) и ждёт его
        /// окончания. Invoke из другого потока в WindowsBase из Mono не возвращается (ждёт кадра
        /// своего потока), поэтому действие ставится в очередь через BeginInvoke и ожидается здесь.
        /// </summary>
        void OnDispatcher(Action action)
        {
            // With no dispatcher, or when already on its thread, the action runs inline; queuing
            // it and then waiting here would block the very thread that has to run it.
            if (_dispatcher == null || _dispatcher.CheckAccess())
            {
                action();
                return;
            }

            // An exception from the action is captured on the dispatcher thread and rethrown here
            // with its original stack, so a failed Add or Remove throws to its caller.
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEvent(false))
            {
                _dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        error = ExceptionDispatchInfo.Capture(ex);
                    }
                    finally
                    {
                        // Set in finally so the waiting thread is released even when the action
                        // throws.
                        done.Set();
                    }
                }));
                done.WaitOne();
            }
            error?.Throw();
        }

        /// <summary>
        /// The lock is taken on the dispatcher thread around the change, so a reader on another
        /// thread sees the list either wholly before or wholly after it.
        /// </summary>
        void Change(Action change)
        {
            OnDispatcher(() =>
            {
                lock (_sync)
                    change();
            });
        }

        #region IList<T>

        public T this[int index]
        {
            get
            {
                lock (_sync)
                    return _source[index];
            }
            set => Change(() => _source[index] = value);
        }

        public int Count
        {
            get
            {
                lock (_sync)
                    return _source.Count;
            }
        }

        public bool IsReadOnly => false;

        public void Add(T item) => Change(() => _source.Add(item));

        public void Insert(int index, T item) => Change(() => _source.Insert(index, item));

        public bool Remove(T item)
        {
            bool removed = false;
            // removed is assigned on the dispatcher thread before OnDispatcher returns, so this
            // returns the source's own answer.
            Change(() => removed = _source.Remove(item));
            return removed;
        }

        public void RemoveAt(int index) => Change(() => _source.RemoveAt(index));

        public void Clear() => Change(() => _source.Clear());

        public bool Contains(T item)
        {
            lock (_sync)
                return _source.Contains(item);
        }

        public int IndexOf(T item)
        {
            lock (_sync)
                return _source.IndexOf(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (_sync)
                _source.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Перебор снимка: коллекцию можно менять, пока он идёт.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            // The copy is made under the lock and walked outside it, so the loop body may change
            // the list freely; changes made after the copy are not seen.
            T[] snapshot;
            lock (_sync)
                snapshot = _source.ToArray();
            return ((IEnumerable<T>)snapshot).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        #endregion

        #region IList (for WPF bindings)

        object IList.this[int index]
        {
            get => this[index];
            // A value that is not a T throws at this cast on the calling thread, before any change
            // is queued.
            set => this[index] = (T)value;
        }

        bool IList.IsFixedSize => false;

        bool ICollection.IsSynchronized => true;

        object ICollection.SyncRoot => _sync;

        int IList.Add(object value)
        {
            int index = -1;
            Change(() =>
            {
                _source.Add((T)value);
                // Count is read in the same locked change as the add, so no other write can come
                // between them; adding to a list of 3 items gives index 3.
                index = _source.Count - 1;
            });
            return index;
        }

        /// <summary>
        /// Null and values of another type count as absent instead of throwing, unlike the indexer
        /// and Insert.
        /// </summary>
        bool IList.Contains(object value) => value is T item && Contains(item);

        int IList.IndexOf(object value) => value is T item ? IndexOf(item) : -1;

        void IList.Insert(int index, object value) => Insert(index, (T)value);

        void IList.Remove(object value)
        {
            if (value is T item)
                Remove(item);
        }

        void ICollection.CopyTo(Array array, int index)
        {
            lock (_sync)
                ((ICollection)_source).CopyTo(array, index);
        }

        #endregion
    }
}
