using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Alnotor.WPF.Converters
{
    /// <summary>
    /// Основа конвертеров значений. В XAML пишется как расширение разметки
    /// (Converter={conv:MyConverter}) и отдаёт один общий экземпляр.
    /// </summary>
    public abstract class ConverterBase<T> : MarkupExtension, IValueConverter where T : ConverterBase<T>, new()
    {
        static T _instance;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new T());
        }

        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        /// <summary>
        /// Обратное преобразование не поддерживается, пока конвертер его не переопределит.
        /// </summary>
        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException(GetType().Name + " не поддерживает обратное преобразование");
        }
    }
}
