using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Alnotor.Core.Collections
{
    /// <summary>
    /// Фоновая обработка коллекции: по таймеру отбирает элементы фильтром и передаёт их списком
    /// обработчику (даже пустым). Проходы не накладываются: запрошенный во время прохода
    /// выполняется сразу после него.
    /// </summary>
    public class ProcessCollectionWatcher<T>
    {
        readonly IEnumerable<T> _collection;
        readonly int _interval;
        readonly Func<T, bool> _filter;
        readonly Action<List<T>> _process;
        readonly Timer _timer;
        readonly object _sync = new object();
        bool _running;
        bool _pending;

        /// <param name="collection">коллекция</param>
        /// <param name="interval">промежуток между проходами, мс</param>
        /// <param name="filter">какие элементы обрабатывать</param>
        /// <param name="process">обработчик отобранных элементов</param>
        public ProcessCollectionWatcher(IEnumerable<T> collection, int interval, Func<T, bool> filter, Action<List<T>> process)
        {
            _collection = collection;
            _interval = interval;
            _filter = filter;
            _process = process;
            _timer = new Timer(OnTimer);
        }

        /// <summary>
        /// Проход сейчас же (в фоне), дальше - каждый интервал.
        /// </summary>
        public void BeginStart()
        {
            BeginStartAfter(0);
        }

        /// <summary>
        /// Первый проход через dueTime мс, дальше - каждый интервал.
        /// </summary>
        public void BeginStartAfter(int dueTime)
        {
            _timer.Change(dueTime, _interval);
        }

        void OnTimer(object state)
        {
            lock (_sync)
            {
                if (_running)
                {
                    _pending = true;
                    return;
                }
                _running = true;
            }

            bool again;
            do
            {
                try
                {
                    _process(_collection.Where(_filter).ToList());
                }
                catch (Exception ex)
                {
                    Alnotor.Log.Write("Ошибка фоновой обработки " + typeof(T).Name, ex);
                }

                lock (_sync)
                {
                    again = _pending;
                    _pending = false;
                    _running = again;
                }
            }
            while (again);
        }
    }
}
