/*
 * Base for dialog view models. It provides OK and Cancel commands that set DialogResult and close
 * the view. When the view closes, it calls OnClose and then the OK or cancel callback stored by
 * ShowAsTrainDialog or ShowAsDialogWindow. If the view is a Window, its content element is also
 * hooked. Its first Loaded event triggers OnLoad once. It also handles ApplicationCommands.Close,
 * whose parameter picks OK (true) or Cancel (anything else).
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using GalaSoft.MvvmLight.Command;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Abstract
{
    /// <summary>
    /// Класс модели представления диалога
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class DialogViewModel<T> : ViewModelBase<T>
        where T : IDialogView
    {
        /// <summary>
        /// Builds the commands and subscribes to Closed before anything is shown, so every close
        /// reaches ProcessClosed.
        /// </summary>
        public DialogViewModel(T view)
            : base(view)
        {
            OkCommand = new RelayCommand(OK);
            CancelCommand = new RelayCommand(Cancel);
            view.Closed += View_Closed;
            // Only Window views get the Loaded and Close-command hooks. Other IDialogView
            // implementations do not get OnLoad called from here.
            if (view is Window)
            {
                var element = (view as Window).Content as FrameworkElement;
                if (element != null)
                {
                    element.Loaded += View_Loaded;
                    element.CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, AppCommandClose_Executed));
                }
            }
        }

        

        /// <summary>
        /// Комманда нажатия на кнопку "ОК"
        /// </summary>
        private ICommand okCommand;
        public ICommand OkCommand
        {
            get
            {
                return okCommand;
            }
            // Set only once, in the constructor.
            private set
            {
                if (okCommand == value) { return; }
                okCommand = value;
                RaisePropertyChanged("OkCommand");
            }
        }

        /// <summary>
        /// Комманда нажатия на кнопку "Отмена"
        /// </summary>
        private ICommand cancelCommand;
        public ICommand CancelCommand
        {
            get
            {
                return cancelCommand;
            }
            private set
            {
                if (cancelCommand == value) { return; }
                cancelCommand = value;
                RaisePropertyChanged("CancelCommand");
            }
        }

        /// <summary>
        /// Обособая обработка события закрытия формы
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AppCommandClose_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // When the view is a Window with content, the command is raised again, targeted at the
            // window itself, and marked handled. The bool mapping below applies only in other
            // cases.
            if (ViewCore is Window && (ViewCore as Window).Content != null)
            {
                ApplicationCommands.Close.Execute(e.Parameter, ViewCore as IInputElement);
                e.Handled = true;
                return;
            }
            // A null or non-bool parameter is treated as Cancel.
            if (!(e.Parameter is bool))
            {
                this.Cancel();
                return;
            }
            if ((bool)e.Parameter)
            {
                this.OK();
            }
            else
            {
                this.Cancel();
            }
        }

        /// <summary>
        /// Обработка события загрузки формы
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void View_Loaded(object sender, EventArgs e)
        {
            // Unsubscribes so that OnLoad runs only once, even if the content raises Loaded again.
            if (sender is FrameworkElement)
            {
                (sender as FrameworkElement).Loaded -= View_Loaded;
            }
            OnLoad();
        }

        /// <summary>
        /// Обработка события закрытия формы
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void View_Closed(object sender, EventArgs e)
        {
            // Unsubscribes first so that ProcessClosed runs once per subscription.
            ViewCore.Closed -= View_Closed;
            ProcessClosed();
        }

        /// <summary>
        /// Метод, который вызывается перед закрытием окна.
        /// </summary>
        /// <param name="args"></param>
        protected virtual void OnCanceling(CancelEventArgs args)
        {
        }

        /// <summary>
        /// Отмена диалога
        /// </summary>
        protected void Cancel()
        {
            // An override of OnCanceling can set Cancel to true to keep the dialog open. OK has no
            // such hook.
            var args = new CancelEventArgs(false);
            OnCanceling(args);
            if (args.Cancel == false)
            {
                DialogResult = false;
                ViewCore.Close();
            }
        }

        /// <summary>
        /// Устанавливает результат диалога в OK
        /// </summary>
        protected virtual void OK()
        {
            // DialogResult is set before Close because the Closed handler reads it to choose the
            // callback.
            DialogResult = true;
            ViewCore.Close();
        }

        /// <summary>
        /// Результат закрытия диалога
        /// </summary>
        protected bool DialogResult { get; set; }

        /// <summary>
        /// Переопределяется в производном классе и вызывается, когда ОКНО ЗАГРУЖЕНО
        /// </summary>
        protected virtual void OnLoad()
        {
        }

        /// <summary>
        /// Переопределяется в производном классе и вызывается, когда ОКНО ЗГКРОЕТСЯ
        /// </summary>
        protected virtual void OnClose()
        {
        }

        /// <summary>
        /// Обрабатывает событие закрытия окна
        /// </summary>
        private void ProcessClosed()
        {
            OnClose();
            // A close made by any other means leaves DialogResult as it was, which is false by
            // default, so the cancel callback runs.
            if (DialogResult)
            {
                _okResultAction?.Invoke();
            }
            else
            {
                _cancelResultAction?.Invoke();
            }
        }

        /// <summary>
        /// Stored by the ShowAs methods and read in ProcessClosed. A null value means no callback
        /// runs.
        /// </summary>
        private Action _okResultAction;
        private Action _cancelResultAction;

        protected void ShowAsTrainDialog(Action okResult = null, Action cancelResult = null, string title = null)
        {
            _okResultAction = okResult;
            _cancelResultAction = cancelResult;
            // An empty or null title uses the overload without a title.
            if (string.IsNullOrEmpty(title))
            {
                ShowContentService.ShowDialog(ViewCore);
            }
            else
            {
                ShowContentService.ShowDialog(ViewCore, title);
            }
        }

        protected void ShowAsDialogWindow(object owner, Action okResult, Action cancelResult = null)
        {
            _okResultAction = okResult;
            _cancelResultAction = cancelResult;
            // Shown through the view's own ShowDialog with the given owner, not through
            // ShowContentService.
            ViewCore.ShowDialog(owner);
        }
    }
}
