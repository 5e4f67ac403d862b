/*
 * Exposes one KIZ record as the field set of IPrintLabelData for label printing. Every value is
 * read through a null-conditional chain from the KIZ to its owner's dress model, so a missing link
 * yields null instead of an exception. The database is resolved once from the view model locator
 * at construction and is used only to look up the manufacturer address.
 */
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.ViewModel;
using System;

namespace Alnotor.RFID.KIZ.WPF.DataModels.KIZ
{
    public class KizLabelData : IPrintLabelData
    {
        private readonly KIZEntity _kiz;
		private readonly IDatabase _database;

        public KizLabelData(KIZEntity kiz)
        {
	        _kiz = kiz;
	        _database = ViewModelLocator.Instance.GetInstance<IDatabase>();
        }

        public string EPC
        {
            get { return _kiz?.WritedTagId; }
        }

        public string TID
        {
            get { return _kiz?.SignTID; }
        }

        /// <summary>
        /// Falls back to 0 when the KIZ, its owner or the dress model is missing, because a decimal
        /// cannot be null.
        /// </summary>
        public decimal Price
        {
            get { return _kiz?.Owner?.DressModel?.Price ?? 0; }
        }

        public DressModel Model
        {
            get { return _kiz?.Owner?.DressModel; }
        }

        public string ModelName
        {
            get { return Model?.ModelName; }
        }

        public string FullName
        {
            get { return Model?.FullName; }
        }

        public string LabelName
        {
            get { return Model?.LabelName?.Name; }
        }

		public string Country
		{
			get { return Model?.Country?.Name; }
		}

		public string BrandName
		{
			get { return Model?.BrandName?.Name; }
		}

		public string MainFur
        {
            get { return Model?.MainFur?.Name; }
        }

        public string Color
        {
            get { return Model?.Color?.Name; }
        }

        public string Painted
        {
            get { return Model?.PaintedString; }
        }

        public string Size
        {
            get { return Model?.Size?.Name; }
        }

        public string Manufacturer
        {
            get { return Model?.Manufacturer?.Name; }
        }

		public string ManufacturerAddress
		{
			get
			{
				// Guards the helper call, which receives the model itself rather than going
				// through a null-conditional chain.
				if (Model == null)
					return null;
				return ModelsHelper.GetManufacturerAddress(_database, Model);
			}
		}

        public string Declaration
        {
            get { return Model?.Declaration?.Name; }
        }

        public DateTime? DeclarationDate
        {
            get { return Model?.DeclarationDate; }
        }

        /// <summary>
        /// Get-only and not assigned in the constructor, so it stays null for every instance.
        /// </summary>
        public DateTime? MarkingDate { get; }

        public string KIZ
        {
            get { return _kiz?.SignNum; }
        }

        public string GTIN
        {
            get { return Model?.GTIN; }
        }
    }
}
