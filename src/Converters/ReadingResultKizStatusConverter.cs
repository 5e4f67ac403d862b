/*
 * Turns a ReadingResultKizStatus into Russian display text when the binding target is a string.
 * For any other target type the value passes through unchanged.
 */
using Alnotor.WPF.Converters;
using System;
using Alnotor.RFID.KIZ.WPF.DataModels;

namespace Alnotor.RFID.KIZ.WPF.Converters
{
    public class ReadingResultKizStatusConverter : ConverterBase<ReadingResultKizStatusConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType == typeof(string))
            {
                string str = String.Empty;
                // value must be a boxed ReadingResultKizStatus for this cast to succeed. Unknown
                // and any status not listed fall to default and give an empty string.
                switch ((ReadingResultKizStatus)value)
                {
                    case ReadingResultKizStatus.MarkedMe:
                        str = "Использован в маркировке";
                        break;
                    case ReadingResultKizStatus.MarkedRemainderMe:
                        str = "Использован в маркировке остатков";
                        break;
                    case ReadingResultKizStatus.MarkedAnother:
                        str = "Промаркирован в другой программе";
                        break;
                    case ReadingResultKizStatus.PerhapsFree:
                        str = "Возможно свободный КИЗ";
                        break;
                    case ReadingResultKizStatus.IndividualizedIssuerAndMarked:
                        str = "Индивидуализирован эмитентом и маркирован";
                        break;
                    case ReadingResultKizStatus.IndividualizedIssuerNotMarked:
                        str = "Индивидуализирован эмитентом, но не маркирован";
                        break;
                    default:
                        break;
                }
                return str;
            }
            return value;
        }

        /// <summary>
        /// No text-to-status mapping is done here; the base converter's behaviour applies.
        /// </summary>
        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return base.ConvertBack(value, targetType, parameter, culture);
        }

    }
}
