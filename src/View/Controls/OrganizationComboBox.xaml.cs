/*
 * Lets the user pick an organization by typing into an editable combo box whose drop-down shows at
 * most six matches. The constructor loads all organizations from the database and starts GetHints
 * on a pool thread. Each key-up stores the text and signals that loop through _resetEvent. The
 * loop filters by GLN, KPP, INN or full name, asks the marking web service for more when local
 * matches are scarce, and then applies the result on the UI thread through SetSource.
 * SelectedValue and the inner combo's selection mirror each other.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.IO;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.ViewModel;

namespace Alnotor.RFID.KIZ.WPF.View.Controls
{
    /// <summary> Комбобокс с автодополнением наименования компании по GLN, ИНН, КПП или Имени </summary>
    public partial class OrganizationComboBox
    {
        #region Поля

        public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register("SelectedValue",
            typeof (Organization), typeof (OrganizationComboBox),
            new PropertyMetadata(null, OnSelectedValueChanged));

        private static void OnSelectedValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var cbx = (OrganizationComboBox) d;
            // The checks stop a loop: setting the inner selection raises Cbx_OnSelected, which
            // writes SelectedValue back, and that second write finds the values equal.
            if (e.NewValue != e.OldValue && cbx.cbx.SelectedItem != e.NewValue)
            {
                cbx.cbx.SelectedItem = e.NewValue;
            }
        }

        /// <summary>ограничение на выдачу для превью</summary>
        private const int ItemsCountLimit = 6;
        /// <summary>минимальное кол-во для поисков</summary>
        private const int MinItemsCount = 3;

        private ObservableCollection<Organization> itemsSource = new ObservableCollection<Organization>();
        /// <summary>
        /// Every organization the search knows: the database snapshot from the constructor plus
        /// online hints that GetHints has already merged in.
        /// </summary>
        private List<Organization> allOrganisations;
        private string _textForSearch = string.Empty;
        private ManualResetEvent _resetEvent = new ManualResetEvent(false);
        private CancellationTokenSource _hintsCancellation;

        #endregion Поля

        #region Конструкторы

        public OrganizationComboBox()
        {
            this.InitializeComponent();
            this.cbx.ItemsSource = itemsSource;

            this.Unloaded += OrganizationComboBox_Unloaded;
            this.Loaded += OrganizationComboBox_Loaded;

            StartGetHintsThread();
            
            var database = ViewModelLocator.Instance.GetInstance<IDatabase>();
            allOrganisations = database.Organizations.ToList();
            SetSource(allOrganisations);
            ((INotifyCollectionChanged) database.Organizations)
                .CollectionChanged += Organizations_CollectionChanged;
        }

        /// <summary>
        /// Only additions are handled, and they are appended straight to the displayed list without
        /// the six-item limit of SetSource; removals and resets leave the list unchanged.
        /// </summary>
        private void Organizations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null && e.NewItems.Count > 0)
            {
                foreach (Organization organization in e.NewItems)
                {
                    itemsSource.Add(organization);
                }
            }
        }

        private void OrganizationComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (_hintsCancellation.IsCancellationRequested)
            {
                StartGetHintsThread();
            }
        }

        private void OrganizationComboBox_Unloaded(object sender, RoutedEventArgs e)
        {
            _hintsCancellation.Cancel();
            var database = ViewModelLocator.Instance.GetInstance<IDatabase>();
            ((INotifyCollectionChanged) database.Organizations)
                .CollectionChanged -= Organizations_CollectionChanged;
        }

        #endregion Конструкторы

        #region Методы

        private void StartGetHintsThread()
        {
            _hintsCancellation = new CancellationTokenSource();
            ThreadPool.QueueUserWorkItem(GetHints, _hintsCancellation.Token);
        }

        #region Зависимые свойства

        /// <summary> Выделенная компания </summary>
        public Organization SelectedValue
        {
            get { return (Organization) GetValue(SelectedValueProperty); }
            set { SetValue(SelectedValueProperty, value); }
        }

        #endregion Зависимые свойства

        #endregion Методы

        #region Обработчики событий формы

        private void Cbx_OnSelected(object sender, RoutedEventArgs e)
        {
            if (cbx.SelectedItem == null)
            {
                SelectedValue = null;
                return;
            }
            SelectedValue = (Organization) cbx.SelectedItem;
        }

        public void GetHints(object o)
        {
            var token = (CancellationToken) o;
            while (!Dispatcher.HasShutdownStarted)
            {
                // The event is reset right after waking, so the next pass waits for a new
                // keystroke; keys pressed during a search set it again, and only the latest
                // _textForSearch is read.
                WaitHandle.WaitAny(new[] { _resetEvent, token.WaitHandle });
                if (token.IsCancellationRequested)
                {
                    return;
                }
                _resetEvent.Reset();
                string text = _textForSearch;

                List<Organization> newSource = new List<Organization>();
                if (!string.IsNullOrEmpty(text))
                {
                    newSource = allOrganisations.Where(item => item.GLN.ContainsIgnoreCase(text) ||
                                                               (item.KPP?.ContainsIgnoreCase(text) ?? false) ||
                                                               item.INN.ContainsIgnoreCase(text) ||
                                                               item.FullName.ContainsIgnoreCase(text))
                        .Take(ItemsCountLimit).ToList();
                }

                // Online hints are requested only when local search finds fewer than three matches
                // and the text has at least three characters: 'ab' never goes online, but 'abc'
                // with two local matches does.
                if (newSource.Count < MinItemsCount && text.Length >= MinItemsCount)
                {
                    IEnumerable<Organization> found = ViewModelLocator.Instance.GetInstance<IMarkingWebInteractionService>()
                        .GetApplicantsHint(text, KIZApp.Instance.Log).Select((IApplicantFromGISM x) =>
                        {
                            Organization organization = ApplicantsFactory.Create(x);
                            return organization;
                        }).Except(allOrganisations).ToList();

                    // Except has already dropped organizations known locally; the rest go into
                    // both this result and allOrganisations, so a later similar search finds them
                    // without the service.
                    newSource.AddRange(found);
                    allOrganisations.AddRange(found);
                }


                // The update is marshalled to the UI thread that owns the bound itemsSource, and
                // Invoke blocks this loop until SetSource has finished.
                Dispatcher.Invoke(new Action(() =>
                    {
                        SetSource(newSource);
                    }));
            }
        }

        /// <summary>
        /// Opens the modal selection dialog through its view model; a null SelectedOrg leaves the
        /// current selection untouched.
        /// </summary>
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            var orgSelectViewModel = ViewModelLocator.Instance.GetInstance<OrganizationSelectViewModel>();
            orgSelectViewModel.ShowDialog(null);
            if (orgSelectViewModel.SelectedOrg != null)
            {
                SelectedValue = orgSelectViewModel.SelectedOrg;
            }
        }

        #endregion Обработчики событий формы

        private void Cbx_OnKeyUp(object sender, KeyEventArgs e)
        {
            // Every key release, arrows included, reopens the drop-down; empty text does not
            // signal the search, so clearing the box keeps the previous suggestions.
            cbx.IsDropDownOpen = true;
            _textForSearch = cbx.Text;
            if (!string.IsNullOrEmpty(_textForSearch))
            {
                _resetEvent.Set();
            }
        }

        /// <summary>
        /// Brings the displayed list to the first six items of list with few collection changes:
        /// shown items keep their place and new ones are appended. For example, shown [A, B, C] and
        /// new [B, D] removes A and C, then adds D, giving [B, D].
        /// </summary>
        private void SetSource(IEnumerable<Organization> list)
        {
            List<Organization> newSourceList = list.Take(ItemsCountLimit).ToList();
            List<Organization> itemsToAdd = newSourceList.Except(itemsSource).ToList();
            var itemsToRemove = itemsSource.Except(newSourceList).ToList();

            foreach (Organization item in itemsToRemove)
            {
                itemsSource.Remove(item);
            }

            foreach (Organization item in itemsToAdd)
            {
                itemsSource.Add(item);
            }
        }
    }
}
