/*
 * Value converter for grid sizes: a boxed true gives Auto, and anything else, including false,
 * null or another type, gives a zero-pixel length.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace Alnotor.RFID.KIZ.WPF.Controls
{
    public class BooleanToGridLengthConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // true.Equals matches only a boxed bool true, so the string "True" still yields zero.
            if (true.Equals(value)) return GridLength.Auto;
            return new GridLength(0, GridUnitType.Pixel);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion IValueConverter Members
    }
}
