/*
 * Stand-in for WAF's System.Waf.Foundation.Model: the base of every notifying model. Besides the
 * [CallerMemberName] and string forms it offers the expression forms RaisePropertyChanged(() => X)
 * and SetProperty(ref field, value, () => X) that the program calls from inside its classes; the
 * property name is read off the member expression.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace System.Waf.Foundation
{
    /// <summary>
    /// Base class for models that raise <see cref="INotifyPropertyChanged.PropertyChanged"/>.
    /// </summary>
    public abstract class Model : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores the value and raises PropertyChanged for the named property; an equal value
        /// changes nothing and raises nothing.
        /// </summary>
        protected void SetProperty<T>(ref T field, T value, Expression<Func<T>> property)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(property);
        }

        /// <summary>
        /// Raises PropertyChanged for the given property; without an argument, for the calling one.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises PropertyChanged for the property named by the expression, e.g. () => Name.
        /// </summary>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }
    }
}
