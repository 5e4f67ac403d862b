/*
 * Reusable control that lists items with a caller-supplied template and an add command, and can
 * drop checkable entries from its list once they are unchecked. Dependency properties let markup
 * bind the items, template, command, command parameter and the DBAdding flag. Removal relies on
 * the static CheckedChanged event of ObjectCheckable, so every viewer hears every item's change
 * and filters for its own.
 */
using Alnotor.RFID.KIZ.WPF.ViewModel;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Alnotor.RFID.KIZ.WPF.View
{
    /// <summary>
    /// Логика взаимодействия для ItemsViewer.xaml
    /// </summary>
    public partial class ItemsViewer : UserControl
    {
        public static readonly DependencyProperty AddingCommandParameterProperty = DependencyProperty.Register("AddingCommandParameter", typeof(object), typeof(ItemsViewer), new PropertyMetadata(null));
        public static readonly DependencyProperty DBAddingProperty = DependencyProperty.Register("DBAdding", typeof(Boolean), typeof(ItemsViewer), new PropertyMetadata(false));
        /// <summary>
        /// The default ArrayList is created once at registration, so all viewers that never set
        /// Items share that one list.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register("Items", typeof(IEnumerable), typeof(ItemsViewer), new FrameworkPropertyMetadata(new ArrayList()));
        public static readonly DependencyProperty AddCommandProperty = DependencyProperty.Register("AddCommand", typeof(ICommand), typeof(ItemsViewer), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty ItemsTemplateProperty = DependencyProperty.Register("ItemsTemplate", typeof(DataTemplate), typeof(ItemsViewer), new PropertyMetadata(null));
        public ItemsViewer()
        {
            // Local value replacing the false registered default; a DBAdding value given on the
            // element in markup is applied after this and wins.
            DBAdding = true;
            InitializeComponent();
            CreateDressModelTemplateViewModel.ObjectCheckable.CheckedChanged += new EventHandler(ColorCheckable_CheckedChanged);
            Loaded += (s, e) =>
            {
                CreateDressModelTemplateViewModel.ObjectCheckable.CheckedChanged -= new EventHandler(ColorCheckable_CheckedChanged);
                CreateDressModelTemplateViewModel.ObjectCheckable.CheckedChanged += new EventHandler(ColorCheckable_CheckedChanged);
            };
            Unloaded += (s, e) => CreateDressModelTemplateViewModel.ObjectCheckable.CheckedChanged -= new EventHandler(ColorCheckable_CheckedChanged);
        }

        /// <summary>
        /// Plain CLR property, not a dependency property, so markup can set it as a literal but
        /// cannot bind it; it stays false unless set.
        /// </summary>
        public Boolean RemoveAfterDeselection { get; set; }

        public object AddingCommandParameter
        {
            get { return (object)GetValue(AddingCommandParameterProperty); }
            set { this.SetValue(AddingCommandParameterProperty, value); }
        }

        public bool DBAdding
        {
            get { return (bool)GetValue(DBAddingProperty); }
            set { this.SetValue(DBAddingProperty, value); }
        }

        public IEnumerable Items
        {
            get { return (IEnumerable)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        public ICommand AddCommand
        {
            get { return (ICommand)GetValue(AddCommandProperty); }
            set { SetValue(AddCommandProperty, value); }
        }


        public DataTemplate ItemsTemplate
        {
            get { return (DataTemplate)GetValue(ItemsTemplateProperty); }
            set { SetValue(ItemsTemplateProperty, value); }
        }

        /// <summary>
        /// Fires for any ObjectCheckable in the program. An item is removed only when
        /// RemoveAfterDeselection is on, Items is an IList, the item is in this list and it is now
        /// unchecked. For example, unchecking a colour shown in two viewers removes it only from
        /// the viewer with RemoveAfterDeselection set.
        /// </summary>
        void ColorCheckable_CheckedChanged(Object sender, EventArgs e)
        {
            var item = sender as CreateDressModelTemplateViewModel.ObjectCheckable;
            if (item != null)
            {
                if (this.Items is IList)
                {
                    if (this.RemoveAfterDeselection && this.Items.OfType<CreateDressModelTemplateViewModel.ObjectCheckable>().Contains(item) && !item.IsChecked)
                    {
                        (this.Items as IList).Remove((CreateDressModelTemplateViewModel.ObjectCheckable)sender);
                    }
                }
            }
        }
    }
}
