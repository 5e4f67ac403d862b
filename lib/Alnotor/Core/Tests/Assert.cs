using System;
using System.Collections;
using System.Linq.Expressions;
using System.Reflection;

namespace Alnotor.Core.Tests
{
    /// <summary>
    /// Проверки аргументов. Аргумент передаётся лямбдой (() => x), чтобы в исключении стояло его имя.
    /// </summary>
    public static class Assert
    {
        /// <exception cref="ArgumentNullException">аргумент равен null</exception>
        public static void ThatAgrumentNotNull<T>(Expression<Func<T>> argument)
        {
            if (Value(argument) == null)
                throw new ArgumentNullException(Name(argument));
        }

        /// <summary>
        /// Та же проверка для уже известного значения: x.ThatAgrumentNotNull(() => x).
        /// </summary>
        public static void ThatAgrumentNotNull<T>(this T value, Expression<Func<T>> argument)
        {
            if (value == null)
                throw new ArgumentNullException(Name(argument));
        }

        /// <exception cref="ArgumentNullException">аргумент равен null</exception>
        /// <exception cref="ArgumentException">в аргументе нет ни одного элемента</exception>
        public static void ThatAgrumentNotEmpty<T>(Expression<Func<T>> argument) where T : IEnumerable
        {
            var value = Value(argument);
            if (value == null)
                throw new ArgumentNullException(Name(argument));
            if (!value.GetEnumerator().MoveNext())
                throw new ArgumentException("Коллекция не должна быть пустой", Name(argument));
        }

        /// <summary>
        /// Захваченная переменная (() => x) читается из замыкания без компиляции выражения.
        /// </summary>
        static T Value<T>(Expression<Func<T>> argument)
        {
            if (argument.Body is MemberExpression member && member.Expression is ConstantExpression closure
                && member.Member is FieldInfo field)
                return (T)field.GetValue(closure.Value);
            return argument.Compile()();
        }

        static string Name<T>(Expression<Func<T>> argument) => (argument.Body as MemberExpression)?.Member.Name ?? argument.Body.ToString();
    }
}
