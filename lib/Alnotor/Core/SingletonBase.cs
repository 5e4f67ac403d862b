using System;

namespace Alnotor.Core
{
    /// <summary>
    /// Единственный экземпляр класса T. Экземпляром становится первый созданный объект
    /// (в том числе созданный через new); если его ещё нет, Instance создаёт его сам.
    /// </summary>
    public class SingletonBase<T> where T : class
    {
        static readonly object Sync = new object();
        static T _instance;

        protected SingletonBase()
        {
            lock (Sync)
            {
                if (_instance == null)
                    _instance = (T)(object)this;
            }
        }

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (Sync)
                    {
                        // Конструктор сам записывает себя в _instance.
                        if (_instance == null)
                            Activator.CreateInstance(typeof(T), true);
                    }
                }
                return _instance;
            }
        }
    }
}
