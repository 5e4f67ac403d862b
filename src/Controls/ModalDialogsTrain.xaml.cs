/*
 * Keeps a stack of dialogs as tabs, and the newest dialog is always the last item.
 * ApplicationCommands.Open pushes a tab, either by wrapping a UIElement passed as the parameter or
 * by building content from the template that DialogTemplateSelector picks.
 * ApplicationCommands.Close pops the last tab and selects the one before it. Every change to items
 * or selection recomputes the read-only flags that templates bind to. Close is enabled only while
 * the last tab is selected.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using Alnotor.Core;
using Alnotor.Windows.Controls;

namespace Alnotor.RFID.KIZ.WPF.Controls
{
    /// <summary>
    /// Tab used for every pushed dialog; it raises change notifications for its position so its
    /// template can tell whether it is the top dialog.
    /// </summary>
    public class MDTTabItem : TabItem, INotifyPropertyChanged
    {
        public bool IsLastTabItem
        {
            get
            {
                TabControl tc = Parent as TabControl;
                // Position is computed on demand from the parent's items: with three items, the
                // tab at index 2 reports true and the others false.
                if (tc == null || tc.Items.Count == 0) return false;
                if (tc.Items.IndexOf(this) == tc.Items.Count - 1) return true;
                else return false;
            }
        }

        public bool IsNotLastTabItem
        {
            get { return !this.IsLastTabItem; }
        }

        /// <summary>
        /// IsLastTabItem stores nothing, so both selection hooks announce the pair; opening or
        /// closing a dialog changes selection, which is when position can change.
        /// </summary>
        protected override void OnUnselected(RoutedEventArgs e)
        {
            base.OnUnselected(e);
            this.OnPropertyChanged("IsLastTabItem");
            this.OnPropertyChanged("IsNotLastTabItem");
        }

        protected override void OnSelected(RoutedEventArgs e)
        {
            base.OnSelected(e);
            this.OnPropertyChanged("IsLastTabItem");
            this.OnPropertyChanged("IsNotLastTabItem");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// Interaction logic for ModalDialogsTrain.xaml
    /// </summary>
    public partial class ModalDialogsTrain : TabControl
    {
        public ModalDialogsTrain()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Color.Multiply scales all four channels, alpha included, so factors above 1 give the
        /// light shades and 0.8 the dark ones.
        /// </summary>
        public static Color ActiveCaptionColorLight
        {
            get { return Color.Multiply(SystemColors.ActiveCaptionColor, 2.2f); }
        }

        public static Color ActiveCaptionColorDark
        {
            get { return Color.Multiply(SystemColors.ActiveCaptionColor, 0.8f); }
        }

        public static Color InactiveCaptionColorLight
        {
            get { return Color.Multiply(SystemColors.InactiveCaptionColor, 1.3f); }
        }

        public static Color InactiveCaptionColorDark
        {
            get { return Color.Multiply(SystemColors.InactiveCaptionColor, 0.8f); }
        }

        public static DependencyPropertyKey IsActiveDialogSelectedPropertyKey
            = DependencyProperty.RegisterReadOnly("IsActiveDialogSelected", typeof(Boolean), typeof(ModalDialogsTrain), new FrameworkPropertyMetadata(false));
        public bool IsActiveDialogSelected
        {
            get { return (bool)GetValue(IsActiveDialogSelectedPropertyKey.DependencyProperty); }
        }

        public static DependencyPropertyKey IsItemsPanelVisiblePropertyKey
            = DependencyProperty.RegisterReadOnly("IsItemsPanelVisible", typeof(Boolean), typeof(ModalDialogsTrain), new FrameworkPropertyMetadata(false));
        public bool IsItemsPanelVisible
        {
            get { return (bool)GetValue(IsItemsPanelVisiblePropertyKey.DependencyProperty); }
        }

        public static DependencyPropertyKey IsCloseButtonVisiblePropertyKey
            = DependencyProperty.RegisterReadOnly("IsCloseButtonVisible", typeof(Boolean), typeof(ModalDialogsTrain), new FrameworkPropertyMetadata(false));
        public bool IsCloseButtonVisible
        {
            get { return (bool)GetValue(IsCloseButtonVisiblePropertyKey.DependencyProperty); }
        }

        public static DependencyProperty DialogTemplateSelectorProperty =
            DependencyProperty.Register("DialogTemplateSelector", typeof(DataTemplateSelector), typeof(ModalDialogsTrain), new FrameworkPropertyMetadata(null));

        public static DependencyProperty SelectionTemplateSelectorProperty =
            DependencyProperty.Register("SelectionTemplateSelector", typeof(DataTemplateSelector), typeof(ModalDialogsTrain), new FrameworkPropertyMetadata(null));

        public DataTemplateSelector DialogTemplateSelector
        {
            get { return GetValue(DialogTemplateSelectorProperty) as DataTemplateSelector; }
            set { SetValue(DialogTemplateSelectorProperty, value); }
        }

        public DataTemplateSelector SelectionTemplateSelector
        {
            get { return GetValue(SelectionTemplateSelectorProperty) as DataTemplateSelector; }
            set { SetValue(SelectionTemplateSelectorProperty, value); }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            UpdateReadonlyProperties();
            base.OnSelectionChanged(e);
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateReadonlyProperties();
            base.OnItemsChanged(e);
        }

        /// <summary>
        /// Runs before the base handler, so code run by it already sees fresh values. With three
        /// items and index 2 selected, all three flags are true; one item hides the close button;
        /// with no items the panel is hidden, and since SelectedIndex and Count - 1 are then both
        /// -1, IsActiveDialogSelected reads true.
        /// </summary>
        private void UpdateReadonlyProperties()
        {
            System.Console.WriteLine("SelectedIndex = " + SelectedIndex.ToString());
            SetValue(IsActiveDialogSelectedPropertyKey, SelectedIndex == Items.Count - 1);
            SetValue(IsItemsPanelVisiblePropertyKey, Items.Count > 0);
            SetValue(IsCloseButtonVisiblePropertyKey, Items.Count > 1);
        }

        /// <summary>
        /// A UIElement can always be opened; any other parameter, null included, needs
        /// DialogTemplateSelector to exist and return a template for it.
        /// </summary>
        private void Open_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Parameter is UIElement) { e.CanExecute = true; }
            else
            {
                if (DialogTemplateSelector == null)
                {
                    e.CanExecute = false;
                    return;
                }
                DataTemplate templ = DialogTemplateSelector.SelectTemplate(e.Parameter, this);
                if (templ != null)
                { e.CanExecute = true; }
                else { e.CanExecute = false; }
            }
        }

        private void Open_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is UIElement)
            {
                TabItem item = new MDTTabItem();
                try
                {
                    if (e.Parameter is FrameworkElement)
                    {
                        FrameworkElement fel = e.Parameter as FrameworkElement;
                        // An element can have only one logical parent, so it is removed from its
                        // ContentControl or Panel first; a ContentControl is cleared only if it
                        // still holds this element, other parent kinds are left alone, and any
                        // exception is logged while opening goes on.
                        if (fel.Parent != null)
                        {
                            if (fel.Parent is ContentControl)
                            {
                                ContentControl cc = fel.Parent as ContentControl;
                                if (cc.Content == fel) cc.Content = null;
                            }
                            else if (fel.Parent is Panel)
                            { (fel.Parent as Panel).Children.Remove(fel); }
                        }
                    }
                }
                catch (Exception ex) { SingletonBase<KIZApp>.Instance.Log.Write(ex); }
                item.Content = e.Parameter;
                item.DataContext = e.Parameter;
                if (e.Parameter is DependencyObject)
                {
                    // The header is Window.TitleProperty read off the element: the title for a
                    // Window, otherwise whatever value that property holds on the element.
                    string title = (e.Parameter as DependencyObject).GetValue(Window.TitleProperty) as string;
                    item.Header = title;
                }
                else item.Header = e.Parameter.ToString();
                Items.Add(item);
                SelectedIndex = Items.Count - 1;                
                e.Handled = true;
                return;
            }

            if (DialogTemplateSelector == null) return;
            DataTemplate templ = DialogTemplateSelector.SelectTemplate(e.Parameter, this);
            if (templ != null)
            {
                TabItem item = new MDTTabItem();
                // LoadContent builds a new element tree each time, and setting DataContext to the
                // parameter lets the template bind to it; the header is the parameter itself,
                // shown through its ToString.
                item.Content = templ.LoadContent();
                item.DataContext = e.Parameter;
                item.Header = e.Parameter;
                Items.Add(item);
                SelectedIndex = Items.Count - 1;
                e.Handled = true;
            }
        }

        private void Close_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.CloseCanExecute();
            e.Handled = true;
        }

        private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // If Close comes from a TabItem holding a TrainChildControl, and the parameter is not
            // that tab, the command is sent again to that control through the dispatcher after the
            // current routing ends, instead of popping the tab here.
            if (e.OriginalSource is TabItem && e.OriginalSource != e.Parameter)
            {
                Alnotor.RFID.KIZ.WPF.View.Controls.TrainChildControl tcc =
                    (e.OriginalSource as TabItem).Content as Alnotor.RFID.KIZ.WPF.View.Controls.TrainChildControl;
                if (tcc != null)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ApplicationCommands.Close.Execute(e.Parameter, tcc);
                    }));
                    e.Handled = true;
                    return;
                }
            }
            // Always pops the last tab; CloseCanExecute makes sure that tab is the selected one
            // while the command is enabled.
            if (Items.Count > 0)
            {
                Boolean callRefresh = true;
                TabItem lastItem = Items[Items.Count - 1] as TabItem;
                // For a tab recorded in _selectionItemsToSource, the content's SelectedItem is
                // passed back to the stored selector (null when the content is not an ISelector),
                // and the refresh of the tab below is skipped.
                if (_selectionItemsToSource.ContainsKey(lastItem))
                {
                    object selItem = null;
                    if (lastItem.Content is ISelector) selItem = (lastItem.Content as ISelector).SelectedItem;
                    ISelector selSource = _selectionItemsToSource[lastItem] as ISelector;
                    if (selSource != null) selSource.SelectedItem = selItem;
                    callRefresh = false;
                    _selectionItemsToSource.Remove(lastItem);
                }
                Items.Remove(Items[Items.Count - 1]);
                if (Items.Count > 0)
                {
                    // The new last tab is selected and, unless a selection was passed back, is
                    // sent NavigationCommands.Refresh with a null parameter.
                    SelectedItem = Items[Items.Count - 1];
                    if (SelectedItem is IInputElement && callRefresh == true)
                        NavigationCommands.Refresh.Execute(null, SelectedItem as IInputElement);
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Maps a pushed tab to the selector whose selection it edits; the entry is read and
        /// removed when that tab closes.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<TabItem, object> _selectionItemsToSource = new System.Collections.Generic.Dictionary<TabItem, object>();

        /// <summary>
        /// Gives the same answer during the tunnelling preview but leaves the event unhandled, so
        /// Close_CanExecute still runs when it bubbles.
        /// </summary>
        private void CommandBinding_PreviewCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CloseCanExecute();
        }

        /// <summary>
        /// With three tabs and index 1 selected this is false, and with no tabs it is also false.
        /// </summary>
        private Boolean CloseCanExecute()
        {
            return Items.Count > 0 && SelectedIndex == Items.Count - 1;
        }
    }
}
