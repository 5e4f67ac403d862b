/*
 * Takes the input of a barcode scanner that types into a text box like a keyboard. When no new
 * character has come for TimeOut milliseconds (the view models' ScanerTimeOut), or on Enter, the
 * text is handed to Command (the view models' NewBarcodeCommand) and the box is cleared for the
 * next scan.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Threading;

namespace Alnotor.RFID.KIZ.WPF.View.Controls
{
    public class BarcodeScannerBehavior : Behavior<TextBox>
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            nameof(Command), typeof(ICommand), typeof(BarcodeScannerBehavior), new PropertyMetadata(null));

        public static readonly DependencyProperty TimeOutProperty = DependencyProperty.Register(
            nameof(TimeOut), typeof(int), typeof(BarcodeScannerBehavior), new PropertyMetadata(100));

        private readonly DispatcherTimer _timer = new DispatcherTimer();

        public BarcodeScannerBehavior()
        {
            _timer.Tick += Timer_Tick;
        }

        /// <summary> Команда, которой передаётся считанный штрихкод </summary>
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary> Пауза в миллисекундах, после которой ввод сканера считается законченным </summary>
        public int TimeOut
        {
            get { return (int)GetValue(TimeOutProperty); }
            set { SetValue(TimeOutProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.TextChanged += AssociatedObject_TextChanged;
            AssociatedObject.KeyDown += AssociatedObject_KeyDown;
        }

        protected override void OnDetaching()
        {
            _timer.Stop();
            AssociatedObject.TextChanged -= AssociatedObject_TextChanged;
            AssociatedObject.KeyDown -= AssociatedObject_KeyDown;
            base.OnDetaching();
        }

        private void AssociatedObject_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every new character restarts the wait, so the scan is taken only once the scanner
            // has stopped typing.
            _timer.Stop();
            if (string.IsNullOrEmpty(AssociatedObject.Text))
                return;

            _timer.Interval = TimeSpan.FromMilliseconds(Math.Max(TimeOut, 1));
            _timer.Start();
        }

        private void AssociatedObject_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;

            e.Handled = true;
            TakeBarcode();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            TakeBarcode();
        }

        private void TakeBarcode()
        {
            _timer.Stop();
            var barcode = AssociatedObject.Text.Trim();
            AssociatedObject.Clear();
            _timer.Stop();

            // A command that refuses the code (a locked document) gets nothing.
            if (barcode.Length > 0 && Command != null && Command.CanExecute(barcode))
                Command.Execute(barcode);
        }
    }
}
