/*
 * Edits one dress model built from a template plus a chosen size, color and painted flag, and
 * checks whether the database already holds a matching model. Each change to size, color or
 * painted reruns UpdateModelFields. That method clears name, prices and additional code, looks the
 * model up by Gtin first and by template, color, size and painted second, then fills the fields
 * from a found model or generates a new full name. The outcome is kept in HasModel, which has no
 * setter, so each caller of UpdateModelFields raises its change itself. Size and color are picked
 * through dialogs that depend on each other, and validation comes from attributes plus GetError.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Waf.Applications;
using System.Windows.Input;
using Alnotor.Core;
using Alnotor.Core.Tests;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.Helpers;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.ViewModel;
using GalaSoft.MvvmLight.Command;

namespace Alnotor.RFID.KIZ.WPF.DataModels
{
    public class DressModelDataModel: DataModel, IDataErrorInfo
    {
        private string _gtin;
        public string Gtin
        {
            get { return _gtin; }
            private set
            {
                if (string.Equals(_gtin, value, StringComparison.Ordinal)) return;
                _gtin = value;
                RaisePropertyChanged("Gtin");
            }
        }

        /// <summary>
        /// Only the template is asserted non-null. Size and color are still null here, so this
        /// first UpdateModelFields sets HasModel to Null and only resets the editable fields.
        /// </summary>
        public DressModelDataModel(DressModelTemplate template, IDatabase database, IView view, ICommand removeCommand)
        {
            Assert.ThatAgrumentNotNull(() => template);
            _template = template; _database = database; _view = view;
            RemoveCommand = removeCommand;
            UpdateModelFields();
        }

        private IDatabase _database;

        private IView _view;


        private DressModelTemplate _template;

        private Size _size;
        private Color _color;
        private bool _painted;

        private int _countInWarehouse;

        private decimal _price;
        private decimal _discountPrice;

        private string _additionalCode;

        private string _modelFullName;

        /// <summary>
        /// Calls Init with no Gtin, so the lookup goes straight to template, color, size and
        /// painted.
        /// </summary>
        public void Init(Color color, Size size, bool painted)
        {
            Init(color, size, painted, null);
        }


        /// <summary>
        /// Writes the backing fields directly and bypasses the Size, Color and Painted setters. The
        /// model lookup therefore runs once after all three values are in place, not once per
        /// value.
        /// </summary>
        public void Init(Color color, Size size, bool painted, string gtin)
        {
            _color = color;
            _size = size;
            _painted = painted;
            Gtin = gtin;
            UpdateModelFields();

            // HasModel has no setter, so its change must be announced here by hand after the
            // lookup.
            RaisePropertyChanged(() => HasModel);
        }

        public DressModelTemplate DressModelTemplate
        {
            get { return _template; }
        }

        private RelayCommand _selectSizeCommand;
        private RelayCommand _selectColorCommand;

        /// <summary>
        /// When true, UpdateModelFields still clears name and prices but does not refill them from
        /// a found model or generate a name, and it leaves IsNewModel as it was. GetError also
        /// skips the AdditionalCode length check.
        /// </summary>
        private bool _isReadOnlyParams;
        public bool IsReadOnlyParams
        {
            get { return _isReadOnlyParams; }
            set
            {
                if (_isReadOnlyParams == value) return;
                _isReadOnlyParams = value;
                RaisePropertyChanged("IsReadOnlyParams");
            }
        }

        private bool _isNewModel;
        public bool IsNewModel
        {
            get { return _isNewModel; }
            set
            {
                if (_isNewModel == value) return;
                _isNewModel = value;
                // NotIdentical depends on this flag, so it is re-announced with it.
                RaisePropertyChanged("NotIdentical");
                RaisePropertyChanged("IsNewModel");
            }
        }

        /// <summary>
        /// True only for a new model whose generated full name already exists in the database. It
        /// queries the database on every read.
        /// </summary>
        public bool NotIdentical
        {
            get
            {
                if (IsNewModel == false) return false;
                return _database.DatabaseManagerFactory.DressModelManager.HasModelWithSameName(ModelFullName);
            }
        }

        [Required(ErrorMessage = "Требуется указать конкретный размер")]
        public Size Size
        {
            get { return _size; }
            set
            {
                // Comparison is by reference: a different Size object for the same size still
                // triggers a new lookup.
                if (ReferenceEquals(_size, value)) return;

                SetProperty(ref _size, value, () => Size);
                UpdateModelFields();
                RaisePropertyChanged(() => HasModel);
                // The color dialog is opened with the current size, so bindings on the color
                // command are refreshed.
                RaisePropertyChanged("SelectColorCommand");
                RaisePropertyChanged("Size");
            }
        }

        [Required(ErrorMessage = "Требуется указать конкретный цвет")]
        public Color Color
        {
            get { return _color; }
            set
            {
                if (ReferenceEquals(_color, value)) return;
                SetProperty(ref _color, value, () => Color);
                UpdateModelFields();
                RaisePropertyChanged(() => HasModel);
                // The size dialog is opened with the current color, so bindings on the size
                // command are refreshed.
                RaisePropertyChanged("SelectSizeCommand");
                RaisePropertyChanged("Color");
            }
        }

        /// <summary>
        /// Zero and negative counts fail validation; the smallest valid value is 1.
        /// </summary>
        [Range(1, 2147483647, ErrorMessage = "Требуется число > 0")]
        public int CountInWarehouse
        {
            get { return _countInWarehouse; }
            set
            {
                if (_countInWarehouse == value) return;
                SetProperty(ref _countInWarehouse, value, () => CountInWarehouse);
                RaisePropertyChanged("CountInWarehouse");
            }
        }

        [Range(0, double.MaxValue, ErrorMessage = "Требуется число > 0")]
        public decimal Price
        {
            get { return _price; }
            set
            {
                if (Equals(_price, value)) return;
                SetProperty(ref _price, value, () => Price);
                RaisePropertyChanged("Price");
            }
        }

        [Range(0, double.MaxValue, ErrorMessage = "Требуется число > 0")]
        public decimal DiscountPrice
        {
            get { return _discountPrice; }
            set
            {
                if (Equals(_discountPrice, value)) return;
                SetProperty(ref _discountPrice, value, () => DiscountPrice);
                RaisePropertyChanged("DiscountPrice");
            }


        }

        public string AdditionalCode
        {
            get { return _additionalCode; }
            set
            {
                if (string.Equals(_additionalCode, value, StringComparison.Ordinal)) return;
                SetProperty(ref _additionalCode, value, () => AdditionalCode);
                RaisePropertyChanged("AdditionalCode");
            }
        }


        public string ModelFullName
        {
            get { return _modelFullName; }
            set
            {
                if (string.Equals(_modelFullName, value, StringComparison.Ordinal)) return;
                SetProperty(ref _modelFullName, value, () => ModelFullName);
                // A changed name can change whether it collides with an existing model.
                RaisePropertyChanged("NotIdentical");
                RaisePropertyChanged("ModelFullName");
            }
        }

        public bool Painted
        {
            get { return _painted; }
            set
            {
                if (_painted == value) return;
                SetProperty(ref _painted, value, () => Painted);
                // Painted is part of the lookup key, so toggling it can select a different
                // existing model or produce a different generated name.
                UpdateModelFields();
                RaisePropertyChanged(() => HasModel);
                RaisePropertyChanged("Painted");
            }
        }


        public RelayCommand SelectSizeCommand
        {
            get
            {
                // The command is created on first read and cached. The dialog gets the template
                // and the current color. A null result leaves the size unchanged, while a chosen
                // size goes through the Size setter and triggers a new lookup.
                return _selectSizeCommand ?? (_selectSizeCommand = new RelayCommand(() =>
                {
                    var newSize = ViewModelLocator.Instance.GetSize.ShowDialog(_template, _color, _view);
                    if (newSize != null)
                    {
                        Size = newSize;
                    }
                }));
            }
        }

        public RelayCommand SelectColorCommand
        {
            get
            {
                return _selectColorCommand ?? (_selectColorCommand = new RelayCommand(() =>
                {
                    // The color dialog is resolved from the locator on each run and is passed the
                    // current size. Only a non-null color is applied.
                    var newColor = ViewModelLocator.Instance.GetInstance<ViewModel.Dialogs.GetColorViewModel>().ShowDialog(_template, _size, _view);
                    if (newColor != null)
                    {
                        Color = newColor; 
                    }
                }));
            }
        }


        private ICommand _removeCommand;
        public ICommand RemoveCommand
        {
            get { return _removeCommand; }
            private set
            {
                if (_removeCommand == value) return;
                _removeCommand = value;
                RaisePropertyChanged("RemoveCommand");
            }
        }

        private HasModelState _hasModel;
        public HasModelState HasModel
        {
            get { return _hasModel; }
        }

        /// <summary>
        /// Recomputes the derived fields from template, color, size, painted and Gtin. The resets
        /// come first so that no price or name from a previous combination survives when the new
        /// combination has no match.
        /// </summary>
        private void UpdateModelFields()
        {
            Price = 0;
            DiscountPrice = 0;
            AdditionalCode = "";
            ModelFullName = "";

            // If any part of the key is missing, no lookup runs: HasModel becomes Null and the
            // fields stay cleared.
            if (_template == null || _color == null || _size == null)
            {
                _hasModel = HasModelState.Null;
            }
            else
            {
                
                var model = default(DressModel);

                // A non-empty Gtin is tried first. If it finds nothing, the lookup falls back to
                // the attribute combination.
                if (String.IsNullOrEmpty(Gtin) == false)
                {
                    model = _database.DatabaseManagerFactory.DressModelManager.GetModelByGtin(Gtin);
                }
                if (model == null)
                {
                    model = _database.DatabaseManagerFactory.DressModelManager.TryGetModel(_template, _color, _size, _painted);
                }
                
                if (model != null)
                {
                    if (IsReadOnlyParams == false)
                    {
                        IsNewModel = false;

                        ModelFullName = model.FullName;
                        Price = model.Price;
                        DiscountPrice = model.DiscountPrice;
                    }

                    // A found model with a null GTIN gives Yes, and one with a GTIN gives
                    // YesNotActive.
                    _hasModel = model.GTIN == null ? HasModelState.Yes : HasModelState.YesNotActive;
                }
                else
                {
                    if (IsReadOnlyParams == false)
                    {
                        if (string.IsNullOrEmpty(ModelFullName))
                        {
                            if (_color != null && _size != null)
                            {
                                // Each name part falls back to an empty string, so a template
                                // without a label name or model name still yields a full name.
                                var labelName = _template?.LabelName?.Name == null ? string.Empty : _template.LabelName.Name;
                                var model2 = _template?.ModelName == null ? string.Empty : _template.ModelName;
                                var furType = ModelsHelper.GetFurType(_template, ConfigBase<KIZSettings>.Instance.IncludeSecondFurInLabelName);

                                var colorName = _color?.Name == null ? string.Empty : _color.Name;
                                var sizeName = _size?.Name == null ? string.Empty : _size.Name;

                                // The generated name marks the model as new, which makes
                                // NotIdentical check the name for duplicates in the database.
                                ModelFullName = ModelsHelper.GenerateLongName(labelName, model2, furType, colorName, sizeName, _painted);
                                IsNewModel = true;
                            }

                        }
                    }
                    // When no matching model is found, the state is No whether or not a name was
                    // generated.
                    _hasModel = HasModelState.No;
                }
            }



        }

        /// <summary>
        /// Adds validation on top of the attributes. For example, a 51-character additional code is
        /// an error unless the parameters are read-only, and a full name longer than 80 characters
        /// is an error only for a new model. All other members return null here.
        /// </summary>
        protected override string GetError(string memberName)
        {
            string result = null;
            switch (memberName)
            {
                case "AdditionalCode":
                    if (IsReadOnlyParams == false && string.IsNullOrEmpty(_additionalCode) == false && _additionalCode.Length > 50)
                    {
                        result = "Требуется строка < 50";
                    }
                    break;
                case "ModelFullName":
                    if (IsNewModel && string.IsNullOrEmpty(ModelFullName) == false && ModelFullName.Length > 80)
                    {
                        result = "Требуется строка < 50";
                    }
                    break;
            }
            return result;
        }
    }
}
