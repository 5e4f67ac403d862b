using System;
using System.Globalization;
using System.Windows.Input;
using Alnotor.WPF.Converters;

namespace Alnotor.RFID.KIZ.WPF.Converters
{
    /// <summary>
    /// Wraps a bound command so that its button asks CanExecute again whenever WPF suggests it
    /// (after a click, a key press, a change of focus). The view models use RelayCommand from
    /// GalaSoft.MvvmLight.Command, which raises CanExecuteChanged only from RaiseCanExecuteChanged,
    /// so a button whose command depends on the selection would keep the state it had when bound.
    /// </summary>
    public class RequeryCommandConverter : ConverterBase<RequeryCommandConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var command = value as ICommand;
            return command == null ? value : new RequeryCommand(command);
        }

        /// <summary>
        /// Runs the wrapped command; its CanExecuteChanged also follows CommandManager.RequerySuggested.
        /// </summary>
        private sealed class RequeryCommand : ICommand
        {
            private readonly ICommand _command;

            public RequeryCommand(ICommand command)
            {
                _command = command;
            }

            public event EventHandler CanExecuteChanged
            {
                add
                {
                    CommandManager.RequerySuggested += value;
                    _command.CanExecuteChanged += value;
                }
                remove
                {
                    CommandManager.RequerySuggested -= value;
                    _command.CanExecuteChanged -= value;
                }
            }

            public bool CanExecute(object parameter)
            {
                return _command.CanExecute(parameter);
            }

            public void Execute(object parameter)
            {
                _command.Execute(parameter);
            }
        }
    }
}
