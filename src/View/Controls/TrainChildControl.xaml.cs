/*
 * Moves a window's content into this control so that the window's view can be shown inside another
 * host. The window's title is copied once, and its data context is followed whenever it changes.
 * Close commands go to the window or to the hosted content. When the window closes, the control
 * unsubscribes from it and raises Close on its own parent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Alnotor.RFID.KIZ.WPF.View.Abstract;

namespace Alnotor.RFID.KIZ.WPF.View.Controls
{
    public class TrainChildControl : ContentControl
    {
        #region Поля

        public static readonly DependencyProperty TitleProperty =
            Window.TitleProperty.AddOwner(typeof (TrainChildControl), new PropertyMetadata("title"));

        private readonly Window _parentWindow;

        private bool _childCloseSended;

        #endregion Поля

        #region Конструкторы

        public TrainChildControl(Window parentWindow)
        {
            _parentWindow = parentWindow;

            Title = parentWindow.Title;
            DataContext = parentWindow.DataContext;

            // The content is taken off the window before it is set here, because an element can
            // have only one logical parent; if it is not a FrameworkElement, the window is still
            // emptied and this control gets no content.
            FrameworkElement content = parentWindow.Content as FrameworkElement;
            parentWindow.Content = null;
            Content = content;

            CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, AppCommandClose_Executed));

            parentWindow.Closed += ParentWindow_Closed;
            parentWindow.DataContextChanged += ParentWindow_DataContextChanged;
        }

        #endregion Конструкторы

        #region Свойства

        public string Title
        {
            get { return (string) GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public Window ParentWindow => _parentWindow;

        #endregion Свойства

        #region Методы

        private void AppCommandClose_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A window that is not an IDialogView is closed directly. Otherwise, a Close aimed at
            // this control is forwarded once to the content; if that forwarded Close bubbles back
            // unhandled, _childCloseSended leaves it unhandled so it continues up the tree.
            if (_parentWindow != null && !(_parentWindow is IDialogView))
            {
                _parentWindow.Close();
            }
            else if (_childCloseSended == false && e.OriginalSource == this && Content is IInputElement)
            {
                _childCloseSended = true;
                e.Handled = true;
                ApplicationCommands.Close.Execute(e.Parameter, Content as IInputElement);
                _childCloseSended = false;
            }
            else
            {
                e.Handled = false;
            }
        }

        private void ParentWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            DataContext = _parentWindow.DataContext;
        }

        private void ParentWindow_Closed(object sender, EventArgs e)
        {
            _parentWindow.Closed -= ParentWindow_Closed;
            _parentWindow.DataContextChanged -= ParentWindow_DataContextChanged;
            
            OnClosed();
        }

        private void OnClosed()
        {
            ApplicationCommands.Close.Execute(Parent, Parent as IInputElement);
        }

        #endregion Методы
    }
}
