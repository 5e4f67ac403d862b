using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Alnotor.WPF.Collections
{
    /// <summary>
    /// Список, который можно менять и читать из любого потока: изменения выполняются в потоке
    /// интерфейса, уведомления об изменениях приходят там же.
    /// </summary>
    public interface ISyncCollection<T> : IList<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
    }
}
