/*
 * Wraps an ObservableCollection, starting with a copy of its items and repeating every insert,
 * move, replace, remove and clear on it first. Both collections keep the same items at the same
 * indexes as long as the base collection is not changed elsewhere. While the limit check returns
 * true, inserts past the limit are refused with an error message and a LicenseException. An
 * optional beforeInsert filter can drop items without an error.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Waf.Applications.Services;
using System.Windows;
using Alnotor.Core.Tests;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.ViewModel;

namespace Alnotor.RFID.KIZ.WPF.DataModels.Collections
{
    public class LimitedCollection<T> : ObservableCollection<T>
    {
        private readonly ObservableCollection<T> _baseCollection;
        private readonly Func<bool> _needLimitTest;
        private readonly int _limit;
        private readonly string _overLimitMessage;
        private readonly Func<T, bool> _beforeInsert;

        public LimitedCollection(ObservableCollection<T> baseCollection, Func<bool> needLimit, int limit, string overLimitMessage, Func<T, bool> beforeInsert)
            : this(baseCollection, needLimit, limit, overLimitMessage)
        {
            _beforeInsert = beforeInsert;
        }

        public LimitedCollection(ObservableCollection<T> baseCollection, Func<bool> needLimit, int limit, string overLimitMessage)
            : base(baseCollection)
        {
            _baseCollection = baseCollection;
            Assert.ThatAgrumentNotNull(() => needLimit);
            _needLimitTest = needLimit;
            _limit = limit;
            _overLimitMessage = overLimitMessage;
        }

        /// <summary>
        /// The message service is resolved from the view-model locator when the message is shown.
        /// </summary>
        private IMessageService MessageService => ViewModelLocator.Instance.GetInstance<IMessageService>();

        protected override void InsertItem(int index, T item)
        {
            // The limit check runs only when the insert would exceed the limit: with limit 10 and
            // 10 items, the 11th insert calls needLimit and fails if it returns true.
            if (Count + 1 > _limit && _needLimitTest())
            {
                ShowOverLimitMessage();

                // Throwing stops the insert, so neither collection changes and the caller's Add
                // fails.
                throw new LicenseException(typeof(DressModel), this, _overLimitMessage);
            }

            // The filter runs only after the limit check; returning false skips the item in both
            // collections.
            if (_beforeInsert == null || _beforeInsert(item))
            {
                _baseCollection.Insert(index, item);
                base.InsertItem(index, item);
            }
        }

        private void ShowOverLimitMessage()
        {
            // Не работает без асинхронного показа предупреждения 
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                MessageService.ShowError(Application.Current.MainWindow, _overLimitMessage);
            }));
        }

        protected override void ClearItems()
        {
            _baseCollection.Clear();
            base.ClearItems();
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            _baseCollection.Move(oldIndex, newIndex);
            base.MoveItem(oldIndex, newIndex);
        }

        protected override void RemoveItem(int index)
        {
            _baseCollection.RemoveAt(index);
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, T item)
        {
            _baseCollection[index] = item;
            base.SetItem(index, item);
        }
    }
}
