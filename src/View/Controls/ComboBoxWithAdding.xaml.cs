/*
 * A ComboBox that treats AddComboBoxItem entries as actions, not selections: picking one runs
 * AddCommand with AddCommandParameter, and AllowAdding shows or collapses those entries. OnSearch
 * opens a GetObjectViewModel dialog over ItemsSource2 and sets RefreshAction for as long as
 * ShowDialog runs, so assigning a new ItemsSource2 during that time refreshes the dialog's list. A
 * non-null dialog result becomes SelectedValue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel;
using Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs;
using GalaSoft.MvvmLight.Command;

namespace Alnotor.RFID.KIZ.WPF.View.Controls
{
    /// <summary>
    /// Interaction logic for ComboBoxWithAdding.xaml
    /// </summary>
    public partial class ComboBoxWithAdding : ComboBox, IListViewEdit, System.Waf.Applications.IView
    {
        public ComboBoxWithAdding()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty AddCommandProperty =
           DependencyProperty.Register("AddCommand",
                                       typeof(ICommand), typeof(ComboBoxWithAdding),
                                       new PropertyMetadata(null));

        public static readonly DependencyProperty ShowSearchButtonProperty =
           DependencyProperty.Register("ShowSearchButton",
                                       typeof(bool), typeof(ComboBoxWithAdding), new PropertyMetadata(true));

        public static readonly DependencyProperty AllowAddingProperty =
           DependencyProperty.Register("AllowAdding",
                                       typeof(bool), typeof(ComboBoxWithAdding), new PropertyMetadata(true, OnAllowChanging));

        public static readonly DependencyProperty AddCommandParameterProperty =
          DependencyProperty.Register("AddCommandParameter",
                                      typeof(object), typeof(ComboBoxWithAdding), new PropertyMetadata(null));

        /// <summary>
        /// Separate from ItemsSource. Its callback fires when the property is given a new list
        /// object, not when the current list's contents change.
        /// </summary>
        public static readonly DependencyProperty ItemsSource2Property =
            DependencyProperty.Register("ItemsSource2",
                                      typeof(IList), typeof(ComboBoxWithAdding), new PropertyMetadata(null, OnItemSourceChanged));
        /// <summary>
        /// Null except while OnSearch's dialog is showing.
        /// </summary>
        internal Action<ICollection> RefreshAction;

        private static void OnItemSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var d2 = d as ComboBoxWithAdding;
            // With no dialog open, new lists are simply stored and nothing is forwarded.
            if (d2 != null && d2.RefreshAction != null)
            {
                d2.RefreshAction(d2.ItemsSource2);
            }
        }

        public bool ShowSearchButton
        {
            get
            {
                return (bool)GetValue(ShowSearchButtonProperty);
            }

            set
            {
                SetValue(ShowSearchButtonProperty, value);
            }
        }

        public ICommand SearchCommand
        {
            get
            {
                // A new RelayCommand is built on every read; each one just calls OnSearch.
                return new RelayCommand(OnSearch);
            }
        }

        public ICommand AddCommand
        {
            get
            {
                return (ICommand)GetValue(AddCommandProperty);
            }

            set
            {
                SetValue(AddCommandProperty, value);
            }
        }

        public bool AllowAdding
        {
            get
            {
                return (bool)GetValue(AllowAddingProperty);
            }

            set
            {
                SetValue(AllowAddingProperty, value);
            }
        }

        public object AddCommandParameter
        {
            get
            {
                return (object)GetValue(AddCommandParameterProperty);
            }

            set
            {
                SetValue(AddCommandParameterProperty, value);
            }
        }

        public IList ItemsSource2
        {
            get
            {
                return (IList)GetValue(ItemsSource2Property);
            }

            set
            {
                SetValue(ItemsSource2Property, value);
            }
        }

        private static void OnAllowChanging(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var combo = d as ComboBoxWithAdding;

            if (combo == null)
                return;

            // Only AddComboBoxItem entries already in Items are updated here; entries added
            // afterwards keep their own Visibility.
            foreach (var item in combo.Items.OfType<AddComboBoxItem>())
            {
                item.Visibility = ((bool)e.NewValue) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// In the add-entry branch base is never called, so SelectionChanged subscribers never see
        /// the add entry chosen, whether or not AllowAdding is set.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (HasAddItem(e.AddedItems))
            {
                // Wrapping SelectedItem in an array lets HasAddItem match both a raw
                // AddComboBoxItem and a container whose DataContext is one. Clearing it raises a
                // new selection change with no added items, which takes the else branch.
                if (HasAddItem(new[] { SelectedItem }))
                {
                    SelectedItem = null;
                }

                if (AllowAdding)
                {
                    if (AddCommand != null)
                        AddCommand.Execute(AddCommandParameter);
                    return;
                }
            }
            else
            {
                // Separators cannot stay selected; the selection is cleared before base raises the
                // event.
                if (SelectedItem is Separator)
                {
                    SelectedItem = null;
                }
                base.OnSelectionChanged(e);
            }
        }


        private bool HasAddItem(IEnumerable items)
        {
            // For example, a ComboBoxItem whose DataContext is an AddComboBoxItem counts as an add
            // entry. OfType skips nulls, so a null SelectedItem gives false.
            return items.OfType<AddComboBoxItem>().Any() || items.OfType<FrameworkElement>().Any(x => x.DataContext is AddComboBoxItem);
        }

        public void OnSearch()
        {
            var wnd = ViewModelLocator.Instance.GetInstance<GetObjectViewModel>();

            // Passed to the dialog so that its own add action runs this control's AddCommand and
            // then closes the dialog.
            Action action = () =>
            {
                if (AddCommand != null)
                    AddCommand.Execute(AddCommandParameter);
                wnd.Close();
            };
            wnd.AllowAdding = AllowAdding;

            wnd.addCommandAction = action;

            RefreshAction = (e) =>
            {
                wnd.RefreshList(e);
            };

            // The current SelectedValue and ItemsSource2 seed the dialog, and this control is
            // passed along with them.
            var res = wnd.ShowDialog(SelectedValue, ItemsSource2, this);
            // Cleared once ShowDialog returns, so later ItemsSource2 changes no longer reach the
            // closed dialog.
            RefreshAction = null;
            // A null result, for example from a cancelled dialog, leaves the current selection
            // unchanged.
            if (res != null)
            {
                SelectedValue = res;
            }
        }

        #region Implementation of IView

        /// <summary>
        /// The IView DataContext reads and writes this element's own DataContext.
        /// </summary>
        object System.Waf.Applications.IView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        #endregion
    }
}
