/*
 * Adds a Visible property to a grid column: while it is false, coercion forces Width and MinWidth
 * to zero, and any change to it re-runs that coercion. The static constructor installs the
 * coercion callbacks in this type's Width and MinWidth metadata, with a default width of one star
 * and a minimum of zero.
 */
using System.Windows;
using System.Windows.Controls;

namespace Alnotor.RFID.KIZ.WPF.View.Controls
{
    /// <summary> Класс-обертка над ColumnDefinition, более применимая к скрытию стобцов грида </summary>
    public class ColumnDefinitionExtended : ColumnDefinition
    {
        #region Поля

        public static DependencyProperty VisibleProperty;

        #endregion Поля

        #region Конструкторы

        static ColumnDefinitionExtended()
        {
            VisibleProperty = DependencyProperty.Register("Visible", typeof (bool), typeof (ColumnDefinitionExtended),
                new PropertyMetadata(true, OnVisibleChanged));

            WidthProperty.OverrideMetadata(typeof (ColumnDefinitionExtended),
                new FrameworkPropertyMetadata(new GridLength(1, GridUnitType.Star), null, CoerceWidth));

            MinWidthProperty.OverrideMetadata(typeof (ColumnDefinitionExtended),
                new FrameworkPropertyMetadata(0.0, null, CoerceMinWidth));
        }

        #endregion Конструкторы

        #region Свойства

        /// <summary> Определяет привязанное свойство видимости </summary>
        public bool Visible
        {
            get { return (bool) GetValue(VisibleProperty); }
            set { SetValue(VisibleProperty, value); }
        }

        #endregion Свойства

        #region Методы

        /// <summary>
        /// These read and write the same Visible property on any object, in the style of
        /// attached-property accessors.
        /// </summary>
        public static void SetVisible(DependencyObject obj, bool nVisible)
        {
            obj.SetValue(VisibleProperty, nVisible);
        }

        public static bool GetVisible(DependencyObject obj)
        {
            return (bool) obj.GetValue(VisibleProperty);
        }

        private static void OnVisibleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            obj.CoerceValue(WidthProperty);
            obj.CoerceValue(MinWidthProperty);
        }

        /// <summary>
        /// Coercion never changes the stored value, so showing the column again restores it:
        /// Width="2*" has an effective width of 0 while Visible is false and 2* again once it is
        /// true.
        /// </summary>
        private static object CoerceWidth(DependencyObject obj, object nValue)
        {
            if (((ColumnDefinitionExtended) obj).Visible == false)
            {
                return new GridLength(0);
            }
            return nValue;
        }

        private static object CoerceMinWidth(DependencyObject obj, object nValue)
        {
            if (((ColumnDefinitionExtended) obj).Visible == false)
            {
                return 0.0;
            }
            return nValue;
        }

        #endregion Методы
    }
}
