/*
 * A text box that is always read-only and runs Command with its current Text as parameter on a
 * left mouse press, Enter or a touch. Each override then calls the base handler, so the usual text
 * box behaviour still follows.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Alnotor.WPF.Init;

namespace Alnotor.RFID.KIZ.WPF.View.Controls
{
    public class CommandTextBox : TextBox, IIgnoreSelectAllText
    {
        #region Поля

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof (ICommand), typeof (CommandTextBox), new PropertyMetadata(null));

        #endregion Поля

        #region Конструкторы

        public CommandTextBox()
        {
            IsReadOnly = true;
        }

        #endregion Конструкторы

        #region Свойства

        /// <summary> Команда, на которую будет биндинг </summary>
        public ICommand Command
        {
            get { return (ICommand) GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        #endregion Свойства

        #region Методы

        /// <summary>
        /// The preview event fires before the text box itself handles the click.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            RaiseCommand();

            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                RaiseCommand();
            }

            base.OnKeyDown(e);
        }

        protected override void OnTouchDown(TouchEventArgs e)
        {
            RaiseCommand();
            e.Handled = true;

            base.OnTouchDown(e);
        }

        private void RaiseCommand()
        {
            // With no Command nothing happens, and CanExecute is not checked before Execute.
            Command?.Execute(Text);
        }

        #endregion Методы
    }
}
