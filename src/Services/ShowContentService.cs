/*
 * Hands views to the host through the ShowContent event, marked either as main content or as a
 * dialog. The service only prepares the view and raises the event. A Window is first wrapped in a
 * TrainChildControl, and the title overloads set the Title property before showing. Close sends
 * the standard Close command from the view.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs;
using Alnotor.RFID.KIZ.WPF.View.Controls;

namespace Alnotor.RFID.KIZ.WPF.Services {
    using Alnotor.RFID.KIZ.WPF.ViewModel;

    class ShowContentService : IShowContentService {
        readonly ViewModelLocator _locator = ViewModelLocator.Instance;

        #region IShowContentService Members

        public void ShowAsMain(object view) {
            view = ExtractFromWindow(view);

            OnShowContent(view, ShowContentMode.ShowAsMain);
        }

        private object ExtractFromWindow(object view)
        {
            if (view is Window)
            {
                // Only Window instances are wrapped, and every other object reaches the handler
                // unchanged.
                return new TrainChildControl(view as Window);
            }
            else
            {
                return view;
            }
        }

        public void ShowDialog(object view) {
            view = ExtractFromWindow(view);

            OnShowContent(view, ShowContentMode.ShowAsDialog );
        }

        public void Close(object view) {
            // The command is routed from the view, so a Close handler above it in the element tree
            // does the closing. A view that is not an IInputElement is passed as null.
            ApplicationCommands.Close.Execute(null, view as IInputElement);
        }

        public void ShowAsMain(object view, string title) {
            SetTitle(view, title);
            ShowAsMain(view);
        }

        public void ShowDialog(object view, string title) {
            SetTitle(view, title);
            ShowDialog(view);
        }

        private void SetTitle(object view, string title) {

            // The title is written before any wrapping, through Window.TitleProperty, and only for
            // dependency objects with a non-empty title; other views keep the title they have.
            if (view is DependencyObject && !string.IsNullOrEmpty(title))
                (view as DependencyObject).SetValue(Window.TitleProperty, title);
        }

        private void OnShowContent(object view, ShowContentMode mode) {
            // With no handler attached, the call returns without showing anything.
            if (ShowContent != null) {
                var args = new ShowContentEventArgs(view, mode);
                ShowContent(this, args);
            }
        }

        public event EventHandler<ShowContentEventArgs> ShowContent;

        #endregion
    }

    /// <summary>
    /// Carries the view to show and whether to show it as main content or as a dialog, both fixed
    /// at construction.
    /// </summary>
    public class ShowContentEventArgs : EventArgs {

        public ShowContentEventArgs(object view, ShowContentMode mode) {
            View = view;
            Mode = mode;
        }

        public object View {
            get;
            private set;
        }
        public ShowContentMode Mode {
            get;
            private set;
        }
    }
}
