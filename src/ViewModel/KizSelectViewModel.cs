using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;

namespace Alnotor.RFID.KIZ.WPF.ViewModel
{
    /// <summary>
    /// Диалог выбора КИЗ из базы. Each ShowDialog* call fills the list with the KIZ it offers, shows
    /// the dialog and, once it is closed, leaves the choice in SelectedKiz (the first chosen KIZ)
    /// and SelectedKizes (all of them); after Cancel SelectedKiz is null and SelectedKizes empty.
    /// A document passes the KIZ it already holds (left out of the list) and the KIZ taken off it
    /// and not yet saved (offered again, since the saved document still keeps them out of stock).
    /// </summary>
    public class KizSelectViewModel : DialogViewModel<IKizSelectView>
    {
        private readonly IKIZManager _kizManager;
        private IEnumerable<KIZEntity> _kizes;
        private KIZEntity _currentKiz;
        private bool _singleSelection;

        public KizSelectViewModel(IKizSelectView view, IKIZManager kizManager)
            : base(view)
        {
            _kizManager = kizManager;
        }

        /// <summary>
        /// КИЗ, из которых выбирают
        /// </summary>
        public IEnumerable<KIZEntity> Kizes
        {
            get { return _kizes; }
            private set
            {
                if (_kizes == value)
                    return;
                _kizes = value;
                RaisePropertyChanged("Kizes");
            }
        }

        /// <summary>
        /// КИЗ, выделенный в списке (первый из выделенных)
        /// </summary>
        public KIZEntity CurrentKiz
        {
            get { return _currentKiz; }
            set
            {
                if (_currentKiz == value)
                    return;
                _currentKiz = value;
                RaisePropertyChanged("CurrentKiz");
            }
        }

        /// <summary>
        /// Все выделенные в списке КИЗ; the grid keeps this list equal to its selected rows. It is
        /// made before the base constructor gives the view its DataContext, so the grid binds to it.
        /// </summary>
        public ObservableCollection<KIZEntity> SelectedRows { get; } = new ObservableCollection<KIZEntity>();

        /// <summary>
        /// Whether one KIZ is to be chosen rather than several.
        /// </summary>
        public bool SingleSelection
        {
            get { return _singleSelection; }
            private set
            {
                if (_singleSelection == value)
                    return;
                _singleSelection = value;
                RaisePropertyChanged("SingleSelection");
            }
        }

        /// <summary>
        /// Выбранный КИЗ; null when the dialog was cancelled or nothing was chosen.
        /// </summary>
        public KIZEntity SelectedKiz { get; private set; }

        /// <summary>
        /// Выбранные КИЗ (only SelectedKiz when one is to be chosen); empty after Cancel.
        /// </summary>
        public IEnumerable<KIZEntity> SelectedKizes { get; private set; } = new KIZEntity[0];

        /// <summary>
        /// Все КИЗ, кроме удалённых; one is chosen.
        /// </summary>
        public void ShowDialogForAll(object owner)
        {
            Show(owner, _kizManager.FilteredKIZList, null, null, true);
        }

        /// <summary>
        /// КИЗ товаров в наличии (в любом месте хранения).
        /// </summary>
        public void ShowDialog(object owner, KIZEntity[] alreadyAdded, KIZEntity[] alreadyDeleted, bool singleSelection)
        {
            Show(owner, _kizManager.KIZListForSale(), alreadyAdded, alreadyDeleted, singleSelection);
        }

        /// <summary>
        /// КИЗ товаров в наличии в магазине store; null is the main warehouse.
        /// </summary>
        public void ShowDialog(object owner, DB.Store store, KIZEntity[] alreadyAdded, KIZEntity[] alreadyDeleted, bool singleSelection)
        {
            Show(owner, _kizManager.KIZListForSale(store), alreadyAdded, alreadyDeleted, singleSelection);
        }

        /// <summary>
        /// Маркированные КИЗ товаров в наличии, кроме kizes; several can be chosen.
        /// </summary>
        public void ShowDialogForMarked(object owner, IEnumerable<KIZEntity> kizes, KIZEntity[] deleted)
        {
            Show(owner, _kizManager.KIZListForSale(), kizes, deleted, false);
        }

        /// <summary>
        /// Немаркированные (свободные) КИЗ, кроме existing; one is chosen.
        /// </summary>
        public void ShowDialogForUnmarked(object owner, KIZEntity[] existing, KIZEntity[] deleted)
        {
            Show(owner, _kizManager.GetUnmarkedKIZList(false), existing, deleted, true);
        }

        private void Show(object owner, IEnumerable<KIZEntity> offered, IEnumerable<KIZEntity> added, IEnumerable<KIZEntity> deleted, bool singleSelection)
        {
            // Rows of a document that have no KIZ yet come as nulls.
            var excluded = new HashSet<KIZEntity>((added ?? Enumerable.Empty<KIZEntity>()).Where(x => x != null));
            var returned = (deleted ?? Enumerable.Empty<KIZEntity>()).Where(x => x != null);

            SingleSelection = singleSelection;
            SelectedKiz = null;
            SelectedKizes = new KIZEntity[0];
            Kizes = offered.Where(x => !x.IsHide)
                .Concat(returned)
                .Distinct()
                .Where(x => !excluded.Contains(x))
                .OrderBy(x => x.SignNum)
                .ToList();

            DialogResult = false;
            ViewCore.ShowDialog(owner);

            // The window closed by its own close button leaves DialogResult false, as Cancel does.
            if (DialogResult && CurrentKiz != null)
            {
                SelectedKiz = CurrentKiz;
                SelectedKizes = SingleSelection ? new[] { CurrentKiz } : SelectedRows.ToArray();
            }
        }
    }
}
