/*
 * Presents one garment model's warehouse stock as a single row. Every Remain passed in is wrapped
 * in a RemainsDataModel, and the counts and First* properties read those wrappers. The DressModel
 * of the first remain stands for the whole row and supplies the label print data, while per-tag
 * values such as EPC, TID, KIZ and marking date are always null. The row's actions depend on the
 * grouping mode of the parent WarehouseViewModel, and the add-one-more command hands the model
 * back to the caller's callback. Two rows are equal when their remains have the same ids in the
 * same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Windows.Input;
using Alnotor.Core.Tests;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.HardTypes;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.ViewModel;
using GalaSoft.MvvmLight.Command;
using System.ComponentModel;
using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.DataModels
{
    public class WarehouseItemDataModel : IPrintLabelData, INotifyPropertyChanged
    {
        private readonly WarehouseViewModel _parentViewModel;
        private readonly Action<DressModel> _addOneMoreAction;
        private readonly SynchronizingCollection<RemainsDataModel, Remain> _remains;
        private readonly DressModel _model;
        private IDatabase _database;

        // Commands
        private ICommand _addOneMoreCommand;

        /// <summary>
        /// getGtinAction and updateWarehouseList are not kept by this class; they are only passed
        /// into each RemainsDataModel the factory creates.
        /// </summary>
        public WarehouseItemDataModel(WarehouseViewModel parentViewModel, IEnumerable<Remain> remains, IDatabase database, Action<DressModel> getGtinAction, Action<DressModel> addOneMoreAction, Action updateWarehouseList)
        {
            _parentViewModel = parentViewModel;
            _database = database;
            _addOneMoreAction = addOneMoreAction;

            // These checks come after the fields are set but before First(), which would throw on
            // an empty sequence.
            Assert.ThatAgrumentNotNull(() => remains);
            Assert.ThatAgrumentNotEmpty(() => remains);
            Assert.ThatAgrumentNotNull(() => addOneMoreAction);

            // The model is taken from the first remain only, and the other remains are not checked
            // against it.
            _model = remains.First().DressModel;
            // SynchronizingCollection builds one RemainsDataModel per Remain through this factory,
            // so every wrapper shares the same database and callbacks.
            _remains =
                new SynchronizingCollection<RemainsDataModel, Remain>(remains,
                    r => new RemainsDataModel(r, database, getGtinAction, updateWarehouseList));


            AddOneMoreCommand = new RelayCommand(AddOneMore);
        }



        public string FurTypes
        {
            get
            {
                // Joins the main fur and any other furs with "; ", with the main fur first: main
                // fur Mink with other fur Fox gives "Mink; Fox". With no other furs, only the main
                // fur name is returned.
                if (_model.OtherFurs != null && _model.OtherFurs.Any())
                {
                    var furTypes = new List<string> { _model.MainFur.Name };
                    furTypes.AddRange(_model.OtherFurs.Select(x => x.Name));
                    return string.Join("; ", furTypes);
                }

                return _model.MainFur.Name;
            }
        }

        private void AddOneMore()
        {
            _addOneMoreAction(_model);
        }

        public string ModelName
        {
            get { return _model.ModelName; }
        }

        public string TemplateName
        {
            get
            {
                // MainFur is formatted as the entity itself, through its ToString, not through its
                // Name. With no model every part is empty, giving ", , ".
                return $"{_model?.LabelName}, {_model?.ModelName}, {_model?.MainFur}";
            }
        }

        /// <summary>
        /// The attribute is read only by validation; the setter itself does not enforce the
        /// 80-character limit.
        /// </summary>
        [StringLength(80, ErrorMessage = "Требуется строка < 80")]
        public string ModelFullName
        {
            get { return _model.FullName; }
            set
            {
                // An ordinal comparison with the current name skips the save when the text is
                // unchanged.
                if (string.Equals(ModelFullName, value, StringComparison.Ordinal)) return;

                _model.FullName = value;
                // The new name is written straight onto the shared DressModel, and SaveChanges is
                // called before the view is notified, once for each accepted edit.
                _database.SaveChanges();
                OnPropertyChanged("ModelFullName");
            }
        }

        public string ImagePath
        {
            get { return ImageHelper.GetImagePath(_model.ImageName); }
        }

        public int MarkedCount
        {
            get { return _remains.Sum(x => x.MarkedCount); }
        }

        public int UnmarkedCount
        {
            get { return _remains.Sum(x => x.UnmarkedCount); }
        }

        public int TotalCount
        {
            // Each remain adds its marked plus unmarked count. The sums are computed anew on every
            // read, and this class raises no change notification for them.
            get { return _remains.Sum(x => x.MarkedCount + x.UnmarkedCount); }
        }

        public DressModel Model
        {
            get { return _model; }
        }

        public bool IsHide
        {
            get { return Model.IsHide; }
        }

        public bool HasNoGtin
        {
            // True when no remain has a non-empty GTIN: GTINs null and "" give true, while one
            // filled GTIN gives false.
            get { return !_remains.Any(x => !string.IsNullOrEmpty(x.GTIN)); }
        }

        public string FirstSize
        {
            get
            {
                // Each First* property reads the first wrapped remain and returns an empty string,
                // false or null when there is none.
                if (_remains == null || _remains.Count <= 0)
                {
                    return "";
                }

                return _remains[0].Size;
            }
        }

        public string FirstColor
        {
            get
            {
                if (_remains == null || _remains.Count <= 0)
                {
                    return "";
                }

                return _remains[0].Color;
            }
        }

        public string FirstFullName
        {
            get
            {
                if (_remains == null || _remains.Count <= 0)
                {
                    return "";
                }

                return _remains[0].FullName;
            }
        }

        public string FirstStore
        {
            get
            {
                if (_remains == null || _remains.Count <= 0)
                {
                    return "";
                }

                return _remains[0].Store;
            }
        }

        public bool FirstPainted
        {
            get
            {
                return _remains != null && _remains.Count > 0 && _remains[0].Painted;
            }
        }

        public bool CanDelete
        {
            get
            {
                // Delete and recover are offered only when rows are not grouped by model. A
                // visible model can be deleted and a hidden one recovered, so at most one of the
                // two is true.
                return !_parentViewModel.IsGroupByModel && !Model.IsHide;
            }
        }

        public bool CanRecover
        {
            get
            {
                return !_parentViewModel.IsGroupByModel && Model.IsHide;
            }
        }

        public RemainsDataModel FirstRemains
        {
            get
            {
                if (_remains == null || _remains.Count <= 0)
                {
                    return null;
                }

                return _remains[0];
            }
        }

        public ICollection<RemainsDataModel> Remains
        {
            get { return _remains; }
        }


        // Commands
        public ICommand AddOneMoreCommand
        {
            get { return _addOneMoreCommand; }
            private set
            {
                if (_addOneMoreCommand == value) return;

                _addOneMoreCommand = value;
                OnPropertyChanged("AddOneMoreCommand");
            }
        }

        public string GTIN
        {
            get { return _model?.GTIN; }
        }

        /// <summary>
        /// The row carries no per-tag data, so EPC, TID, MarkingDate and KIZ always return null to
        /// the label.
        /// </summary>
        public string EPC
        {
            get { return null; }
        }

        public string TID
        {
            get { return null; }
        }

        public decimal Price
        {
            get { return _model?.Price ?? decimal.Zero; }
        }

        public string FullName
        {
            get { return _model?.FullName; }
        }

        public string LabelName
        {
            get { return _model?.LabelName.Name; }
        }

        public string Country
        {
            get { return _model?.Country.Name; }
        }

        public string BrandName
        {
            get { return _model?.BrandName.Name; }
        }

        public string MainFur
        {
            get { return _model?.MainFur.Name; }
        }

        public string Color
        {
            get { return _model?.Color.Name; }
        }

        public string Painted
        {
            get { return _model != null ? _model.PaintedString : string.Empty; }
        }

        public string Size
        {
            get { return _model != null ? _model.Size.Name : string.Empty; }
        }


        public string Manufacturer
        {
            get { return _model?.Manufacturer.Name; }
        }

        public string ManufacturerAddress
        {
            get { return ModelsHelper.GetManufacturerAddress(_database, _model); }
        }

        public string Declaration
        {
            get { return _model?.Declaration.Name; }
        }

        public DateTime? DeclarationDate
        {
            get { return _model?.DeclarationDate; }
        }

        public DateTime? MarkingDate
        {
            get { return null; }
        }

        public string KIZ
        {
            get { return null; }
        }

        public override bool Equals(object obj)
        {
            var data = obj as WarehouseItemDataModel;

            if (data == null)
            {
                return false;
            }

            // Remains are compared by their joined ids, so order matters: ids 3 then 7 give
            // "|3|7", which differs from "|7|3".
            return GetIds(Remains) == GetIds(data.Remains);
        }

        private static string GetIds(ICollection<RemainsDataModel> remains)
        {
            return remains.Aggregate("", (current, item) => current + "|" + item.Id);
        }

        public override int GetHashCode()
        {
            // The hash comes from the same joined id string, which keeps it consistent with
            // Equals; it changes whenever the remains change.
            return GetIds(Remains).GetHashCode();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local before the null check, so an unsubscribe between
            // the check and the call cannot leave it null.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
