/*
 * Exposes a marked item and its dress model as flat text and values for label printing through
 * IPrintLabelData. The database is resolved from the view-model locator once, at construction, and
 * is used only for the manufacturer address. Most model-based properties return an empty string,
 * zero or null when the item has no model. KIZ, EPC, TID, GTIN and SpecDescription read through
 * the item directly.
 */
using System;

using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.Services;

namespace Alnotor.RFID.KIZ.WPF.DataModels
{
    public class MarkingItemDataModel : IPrintLabelData
    {
        private readonly MarkingItem _markingItem;
        private IDatabase _database;
        
        public MarkingItemDataModel(MarkingItem markingItem)
        {
            _markingItem = markingItem;
            _database = ViewModel.ViewModelLocator.Instance.GetInstance<IDatabase>();
        }

        public MarkingItem Item { get { return _markingItem; } }

        /// <summary>
        /// Requires a loaded KIZEntity on the item; EPC and TID read the same entity.
        /// </summary>
        public string KIZ { get { return _markingItem.KIZEntity.SignNum; } }

        public DressModel Model { get { return _markingItem == null ? null : _markingItem.DressModel; } }

        public string SpecDescription
        {
            get
            {
                var model = _markingItem.DressModel;
                var size = model.Size;
                var color = model.Color;

                // For example, color "Black" and size "48" give "Black, 48, " followed by the
                // painted text from the Painted property.
                return string.Format("{0}, {1}, {2}", color.Name, size.Name, Painted);
            }
        }

        public string GTIN { get { return _markingItem.DressModel.GTIN; } }

        public string EPC { get { return _markingItem.KIZEntity.WritedTagId; } }

        public string TID { get { return _markingItem.KIZEntity.SignTID; } }

        public decimal Price { get { return Model == null ? 0 : Model.Price; } }

        public string ModelName { get { return Model == null ? string.Empty : Model.ModelName; } }

        public string FullName { get { return Model == null ? string.Empty : Model.FullName; } }

        public string LabelName { get { return Model == null ? string.Empty : Model.LabelName.Name; } }

        /// <summary>
        /// Country is cast to FixedItem to read its name, so a value of another type makes the cast
        /// throw.
        /// </summary>
        public string Country { get { return Model == null ? string.Empty : ((DB.HardTypes.FixedItem)Model.Country).Name; } }

        public string BrandName { get { return Model == null ? string.Empty : Model.BrandName.Name; } }

        public string MainFur { get { return Model == null ? string.Empty : Model.MainFur.Name; } }

        public string Color { get { return Model == null ? string.Empty : Model.Color.Name; } }

        public string Painted { get { return Model == null ? string.Empty : Model.PaintedString; } }

        public string Size { get { return Model == null ? string.Empty : Model.Size.Name; } }

        public string Manufacturer { get { return Model == null ? string.Empty : Model.Manufacturer.Name; } }

        public string ManufacturerAddress
        {
            get
            {
                // The model is passed even when it is null, so the helper decides that case.
                return Helpers.ModelsHelper.GetManufacturerAddress(_database, Model);
            }
        }

        public string Declaration { get { return Model == null ? string.Empty : Model.Declaration.Name; } }

        public DateTime? DeclarationDate { get { return Model == null ? default(DateTime?) : Model.DeclarationDate; } }

        /// <summary>
        /// Null when either the item or its marking session is missing.
        /// </summary>
        public DateTime? MarkingDate { get { return _markingItem?.MarkingSession?.CreateDateTime; } }
    }
}
