/*
 * Wraps an ISyncCollection in a WPF ListCollectionView that is also a typed ICollection.
 * Enumeration, Contains and CopyTo see the filtered view, while Add, Remove and Clear write to the
 * wrapped list, whose notifications then update the view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Data;

namespace Alnotor.WPF.Collections
{
    public static class ListCollectionViewFactory
    {
        /// <summary>
        /// Представление коллекции с фильтром. Создавать в потоке интерфейса.
        /// </summary>
        public static IListCollectionView<T> GetInstance<T>(ISyncCollection<T> source, Predicate<object> filter) where T : class
        {
            // ListCollectionView takes a non-generic IList, so the source must implement that
            // interface as well, as SyncCollection does.
            return new TypedListCollectionView<T>((IList)source) { Filter = filter };
        }

        class TypedListCollectionView<T> : ListCollectionView, IListCollectionView<T>
        {
            public TypedListCollectionView(IList list)
                : base(list)
            {
            }

            /// <summary>
            /// Элементы, прошедшие фильтр, в порядке представления.
            /// </summary>
            IEnumerator<T> IEnumerable<T>.GetEnumerator()
            {
                var items = GetEnumerator();
                while (items.MoveNext())
                    yield return (T)items.Current;
            }

            // Changes go to the source list; reads see the filtered items.
            bool ICollection<T>.IsReadOnly => false;

            void ICollection<T>.Add(T item) => ((IList)SourceCollection).Add(item);

            /// <summary>
            /// Membership is checked in the whole source, so an item the filter hides is still
            /// removed and the call returns true.
            /// </summary>
            bool ICollection<T>.Remove(T item)
            {
                var list = (IList)SourceCollection;
                if (!list.Contains(item))
                    return false;
                list.Remove(item);
                return true;
            }

            void ICollection<T>.Clear() => ((IList)SourceCollection).Clear();

            /// <summary>
            /// Unlike Remove, this asks the view, so an item hidden by the filter gives false.
            /// </summary>
            bool ICollection<T>.Contains(T item) => Contains(item);

            void ICollection<T>.CopyTo(T[] array, int arrayIndex)
            {
                foreach (T item in (IEnumerable<T>)this)
                    array[arrayIndex++] = item;
            }
        }
    }
}
