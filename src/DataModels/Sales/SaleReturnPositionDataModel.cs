/*
 * Holds one position of a sales return for editing. Setting Item copies its marking item, return
 * price, model and KIZ into local fields, and those edits stay local until ApplyChanges writes
 * them back. The two check flags, by contrast, write through to Item at once. ReturnType comes
 * from the position's type; together with whether a new KIZ is present, it decides if the garment
 * needs re-marking and which placeholder text is shown.
 */
using System;
using System.Waf.Applications;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.Sales;

namespace Alnotor.RFID.KIZ.WPF.DataModels.Sales
{
    public class SaleReturnPositionDataModel : DataModel
    {
        private SalesReturnDocumentPosition _item;
        private bool _isNew;
        private decimal _returnPrice;
        private DressModel _model;
        private KIZEntity _kIZ;
        private MarkingItem _markingItem;

        public SaleReturnPositionDataModel(SalesReturnDocumentDataModel parent)
        {
            Parent = parent;
        }

        public bool IsNew
        {
            get { return _isNew; }
            set
            {
                if (_isNew == value) return;
                _isNew = value;
                RaisePropertyChanged(() => IsNew);
            }
        }

        public SalesReturnDocumentDataModel Parent { get; }

        public SalesReturnDocumentPosition Item
        {
            get { return _item; }
            set
            {
                if (_item == value) return;
                _item = value;
                // The notifications raised before RefreshData cover values read straight from
                // Item; RefreshData then raises those for the copied fields.
                RaisePropertyChanged(() => IsDateRight);
                RaisePropertyChanged(() => IsKizDamaged);
                RaisePropertyChanged(() => ReturnType);
                RaisePropertyChanged(() => NewKizString);
                RaisePropertyChanged(() => KIZString);
                RaisePropertyChanged(() => RequiredRemarking);
                RaisePropertyChanged(() => Item);
                // Item must not be null here, because RefreshData reads its members.
                RefreshData();
            }
        }

        public decimal ReturnPrice
        {
            get { return _returnPrice; }
            set
            {
                if (decimal.Equals(_returnPrice, value)) return;
                _returnPrice = value;
                RaisePropertyChanged(() => ReturnPrice);
            }
        }

        public bool IsDateRight
        {
            get { return Item?.IsDateRight ?? false; }
            // The flag goes straight to Item rather than to a local field. ReturnType and
            // NewKizString are raised as well, so the view rereads Item.Type. With no Item,
            // nothing is stored.
            set
            {
                if (IsDateRight == value) return;
                if (Item != null) Item.IsDateRight = value;

                RaisePropertyChanged(() => ReturnType);
                RaisePropertyChanged(() => NewKizString);
                RaisePropertyChanged(() => RequiredRemarking);
                RaisePropertyChanged(() => IsDateRight);
            }
        }

        public bool IsKizDamaged
        {
            get { return Item?.IsKizDamaged ?? false; }
            set
            {
                if (IsKizDamaged == value) return;
                if (Item != null) Item.IsKizDamaged = value;

                RaisePropertyChanged(() => ReturnType);
                RaisePropertyChanged(() => NewKizString);
                RaisePropertyChanged(() => RequiredRemarking);
                RaisePropertyChanged(() => IsKizDamaged);
            }
        }

        public DressModel Model
        {
            get { return _model; }
            set
            {
                // Model drives all the descriptive properties below, so each of them is raised
                // when it changes.
                if (_model == value) return;
                _model = value;
                RaisePropertyChanged(() => ModelName);
                RaisePropertyChanged(() => Color);
                RaisePropertyChanged(() => LabelName);
                RaisePropertyChanged(() => FullName);
                RaisePropertyChanged(() => Size);
                RaisePropertyChanged(() => Painted);
                RaisePropertyChanged(() => GTIN);
                RaisePropertyChanged(() => Model);
            }
        }

        public KIZEntity KIZ
        {
            get { return _kIZ; }
            set
            {
                if (_kIZ == value) return;
                _kIZ = value;
                RaisePropertyChanged(() => KIZString);
                // FullName falls back to the KIZ's marked model name when no model is set, so it
                // is raised here as well.
                RaisePropertyChanged(() => FullName);
                RaisePropertyChanged(() => KIZ);
            }
        }

        public KIZEntity NewKiz => MarkingItem?.KIZEntity;


        public MarkingItem MarkingItem
        {
            get { return _markingItem; }
            set
            {
                if (_markingItem == value) return;
                _markingItem = value;
                RaisePropertyChanged(() => NewKiz);
                RaisePropertyChanged(() => NewKizString);
                RaisePropertyChanged(() => RequiredRemarking);
                RaisePropertyChanged(() => MarkingItem);
            }
        }

        public string NewKizString {
            get
            {
                // Without a new KIZ, any type other than Good shows the re-marking placeholder and
                // Good shows the not-required one; once a KIZ is assigned, its SignNum is shown.
                if (MarkingItem?.KIZEntity == null)
                {
                    return ReturnType != SalesReturnDocumentPositionType.Good ? "[Перемаркировка]" : "[Не требуется]";
                }
                return MarkingItem.KIZEntity.SignNum;
            }
        }

        public SalesReturnDocumentPositionType ReturnType
        {
            get { return Item?.Type ?? SalesReturnDocumentPositionType.Unknown; }
        }

        public string KIZString
        {
            get
            {
                // An Unknown type, which is also what a missing Item gives, shows a placeholder
                // instead of the KIZ number.
                if (ReturnType == SalesReturnDocumentPositionType.Unknown) return "[Неизвестен]";

                return KIZ?.SignNum;
            }
            set
            {
                if (string.Equals(KIZString, value, StringComparison.Ordinal)) return;
                RaisePropertyChanged(() => KIZString);
                RaisePropertyChanged(() => KIZString);
            }
        }

        /// <summary>
        /// True only when no new KIZ is assigned and the type is not Good, so Unknown also counts
        /// as needing re-marking.
        /// </summary>
        public bool RequiredRemarking => MarkingItem?.KIZEntity == null && ReturnType != SalesReturnDocumentPositionType.Good;


        public string ModelName => Model?.ModelName;

        public string Color => Model?.Color?.Name;

        public string LabelName => Model?.LabelName?.Name;

        public string FullName => Model != null ? Model.CorrectFullName : KIZ?.MarkedModelName;

        public string Size => Model?.Size?.Name;

        public bool? Painted => Model?.Painted;

        public string GTIN => Model?.GTIN;

        /// <summary>
        /// Each value goes through its property setter, so the dependent notifications fire for
        /// every changed value.
        /// </summary>
        private void RefreshData()
        {
            MarkingItem = Item.MarkingItem;
            ReturnPrice = Item.ReturnPrice;
            Model = Item.Model;
            KIZ = Item.Kiz;

            RaisePropertyChanged(() => ReturnType);
            RaisePropertyChanged(() => NewKizString);
        }

        public void ApplyChanges()
        {
            // IsDateRight and IsKizDamaged are not copied here because their setters already wrote
            // them to Item.
            Item.MarkingItem = MarkingItem;
            Item.Model = Model;
            Item.ReturnPrice = ReturnPrice;
            Item.Kiz = KIZ;
        }
    }
}
