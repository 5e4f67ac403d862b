/*
 * Tells the view model whether the fields of a form are filled in correctly: IsValid is true while
 * none of the bindings inside the element reports a validation error. Bindings take part when
 * they have ValidatesOnDataErrors=True and NotifyOnValidationError=True. Bind IsValid with
 * Mode=OneWayToSource to the view model's IsDataValid (or IsValid).
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Alnotor.RFID.KIZ.WPF.View.Controls
{
    public class ValidationStateBehavior : Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty IsValidProperty = DependencyProperty.Register(
            nameof(IsValid), typeof(bool), typeof(ValidationStateBehavior), new PropertyMetadata(true));

        private int _errorCount;

        /// <summary> Признак, что данные заполнены верно </summary>
        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            set { SetValue(IsValidProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            Validation.AddErrorHandler(AssociatedObject, OnValidationError);
        }

        protected override void OnDetaching()
        {
            Validation.RemoveErrorHandler(AssociatedObject, OnValidationError);
            base.OnDetaching();
        }

        private void OnValidationError(object sender, ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Added)
                _errorCount++;
            else
                _errorCount--;

            // SetCurrentValue keeps the binding to the view model.
            SetCurrentValue(IsValidProperty, _errorCount <= 0);
        }
    }
}
