using System.Collections.Generic;
using System.ComponentModel;

namespace Alnotor.WPF.Collections
{
    /// <summary>
    /// Представление коллекции (фильтр, сортировка) с перечислением элементов типа T.
    /// </summary>
    public interface IListCollectionView<T> : ICollectionView, ICollection<T>
    {
    }
}
