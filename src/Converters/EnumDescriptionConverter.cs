using System;
using System.Globalization;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.WPF.Converters;

namespace Alnotor.RFID.KIZ.WPF.Converters
{
    /// <summary>
    /// Shows an enum value by the text of its [Description] attribute ("Вшивной" for
    /// SignTypeEnum.Sewn); a value without one is shown by its name, null as an empty text.
    /// </summary>
    public class EnumDescriptionConverter : ConverterBase<EnumDescriptionConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var enumValue = value as Enum;
            return enumValue != null ? enumValue.GetDescription() : value?.ToString() ?? string.Empty;
        }
    }
}
