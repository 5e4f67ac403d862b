/*
 * Edits one position of a goods movement document; the subclasses differ only in the allowed price
 * range. Item loads price, VAT and KIZ from the stored position. KIZString looks up a KIZ by sign
 * number and accepts it only if stock records or marking status allow another use in this
 * document. SetPrice recalculates VAT through the sales manager whenever the price changes, and
 * ApplyChanges copies price, VAT and KIZ back to the stored position.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Waf.Applications;
using System.Waf.Applications.Services;
using System.ComponentModel.DataAnnotations;
using Alnotor.Core;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.KIZ;
using Alnotor.RFID.KIZ.DB.Moves;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.Properties;
using Alnotor.RFID.KIZ.WPF.ViewModel;

namespace Alnotor.RFID.KIZ.WPF.DataModels.Moves
{
	public abstract class MoveDocumentPositionDataModel : DataModel
	{
		private MovePosition _item;
		/// <summary>
		/// Backing field for the abstract Price; subclasses return it and route every assignment
		/// through SetPrice.
		/// </summary>
		protected decimal _price;
		private readonly MoveDocumentDataModel _parent;
		#region Properties

		private bool _isNew;

		public bool IsNew
		{
			get { return _isNew; }
			set
			{
				if (_isNew == value)
					return;
				_isNew = value;
				RaisePropertyChanged("IsNew");
			}
		}
		#endregion
		public MoveDocumentPositionDataModel(MoveDocumentDataModel parent)
		{
			_parent = parent;
		}
		public MoveDocumentDataModel Parent
		{
			get { return _parent; }
		}
		public abstract decimal Price
		{
			get;
			set;
		}

		public MovePosition Item
		{
			get { return _item; }
			set
			{
				if (_item == value)
					return;
				_item = value;
				RaisePropertyChanged("Item");
				RefreshData();
			}
		}

		/// <summary>
		/// Each price change recomputes NDS from the new price via ISalesManager.GetNDS, so the two
		/// stay consistent.
		/// </summary>
		protected void SetPrice(decimal value)
		{
			_price = value;
			NDS = ViewModelLocator.Instance.GetInstance<ISalesManager>().GetNDS(_price);
			RaisePropertyChanged(() => Price);
		}


		private decimal _nds;

		public decimal NDS
		{
			get { return _nds; }
			set
			{
				if (_nds == value)
					return;
				_nds = value;
				RaisePropertyChanged("NDS");
			}
		}

		private KIZEntity _kiz;

		public KIZEntity KIZ
		{
			get { return _kiz; }
			set
			{
				if (_kiz == value)
					return;
				_kiz = value;
				RaisePropertyChanged("PriceKiz");
				RaisePropertyChanged("DiscountPriceKiz");
				RaisePropertyChanged("KIZString");
				RaisePropertyChanged("ModelName");
				RaisePropertyChanged("Color");
				RaisePropertyChanged("LabelName");
				RaisePropertyChanged("FullName");
				RaisePropertyChanged("Size");
				RaisePropertyChanged("Painted");
				RaisePropertyChanged("GTIN");
				RaisePropertyChanged("AdditionalCode");
				RaisePropertyChanged("KIZ");
			}
		}

		public decimal PriceKiz
		{
			get { return KIZ?.Owner?.DressModel?.Price ?? 0; }
		}

		public decimal DiscountPriceKiz
		{
			get { return KIZ?.Owner?.DressModel?.DiscountPrice ?? 0; }
		}

		[Required(ErrorMessage = "Необходимо указать КИЗ")]
		public string KIZString
		{
			get
			{
				return KIZ?.SignNum;
			}
			set
			{
				if (KIZString == value)
					return;
				// A lookup happens only when no KIZ is set yet. Otherwise the typed value is
				// discarded and the notification restores the displayed sign number.
				if (KIZ == null)
				{
					KIZEntity kiz;
					kiz = ViewModelLocator.Instance.GetInstance<IKIZManager>().GetKIZBySignNum(value);


					if (kiz != null)
					{
						var remain = ViewModelLocator.Instance.GetInstance<IRemainsManager>().GetRemainByKiz(kiz);
						if (remain != null)
						{
							// Example: the movements for this KIZ sum to 1 and no new position
							// holds it, so playerCount 0 < 1 and the KIZ is accepted. A second new
							// position finds playerCount 1, fails that test, and is accepted only
							// if a deleted position with this KIZ raises the total above 1.
							var movements =
								remain.DressModel.RemainMovements.Where(x => x.KIZ == kiz).Sum(x => x.Shift);
							var playerCount =
								Parent.Positions.Count(x => x.IsNew && x.KIZ == kiz);
							if (remain.MarkedCount > 0 && playerCount < movements)
								KIZ = kiz;
							else if (Parent != null && movements + Parent.GetDeletedPositions().Count(x => x.Kiz == kiz) > playerCount)
							{
								KIZ = kiz;
							}
						}
						else if (kiz.IsMarkedInGISM == true
								&& Parent.Positions.Count(x => x.IsNew && x.KIZ == kiz) == 0
							&& !ViewModelLocator.Instance.GetInstance<ISalesManager>().GetSoldKisesMarkedInGISM().Any(x => x == kiz))
						{
							// With no stock record, a KIZ is taken only if it is marked in GISM,
							// not already used by a new position here, and not among the KIZes
							// sold while marked in GISM.
							KIZ = kiz;
						}
					}
					// A newly accepted KIZ takes its price from its model, and setting it through
					// SetPrice also recalculates NDS.
					if (KIZ != null)
						Price = KIZ.Owner?.DressModel?.Price ?? 0;
					RaisePropertyChanged(() => KIZString);

				}


				RaisePropertyChanged("KIZString");
			}
		}

		public string ModelName
		{
			get { return KIZ?.Owner?.DressModel?.ModelName; }
		}

		public string Color
		{
			get { return KIZ?.Owner?.DressModel?.Color?.Name; }
		}

		public string LabelName
		{
			get { return KIZ?.Owner?.DressModel?.LabelName?.Name; }
		}

		public string FullName
		{
			get { return KIZ?.MarkedModelName; }
		}

		public string Size
		{
			get { return KIZ?.Owner?.DressModel?.Size?.Name; }
		}

		public bool? Painted
		{
			get { return KIZ?.Owner?.DressModel?.Painted; }
		}

		public string GTIN
		{
			get { return KIZ?.Owner?.DressModel?.GTIN; }
		}

		public string AdditionalCode
		{
			get { return KIZ?.Owner?.DressModel?.AdditionalCode; }
		}

		/// <summary>
		/// Assigns _price directly rather than through SetPrice, so the stored NDS is kept instead
		/// of being recalculated; NDS is then set from the item.
		/// </summary>
		private void RefreshData()
		{
			_price = Item.Price;
			NDS = Item.Nds;
			KIZ = Item.Kiz;
		}

		public void ApplyChanges()
		{
			Item.Price = Price;
			Item.Nds = NDS;
			Item.Kiz = KIZ;
		}
	}

	public class MoveDocumentPositionMainDataModel : MoveDocumentPositionDataModel
	{
		public MoveDocumentPositionMainDataModel(MoveDocumentDataModel parent) : base(parent)
		{ }

		/// <summary>
		/// Validation requires a price of at least 1 here.
		/// </summary>
		[Required(ErrorMessage = "Необходимо указать цену")]
		[System.ComponentModel.DataAnnotations.Range(1d, double.MaxValue, ErrorMessage = "Цена должна быть > 0")]
		public override decimal Price
		{
			get { return _price; }
			set { SetPrice(value); }
		}
	}

	public class MoveDocumentPositionPermitZeroPriceDataModel : MoveDocumentPositionDataModel
	{
		public MoveDocumentPositionPermitZeroPriceDataModel(MoveDocumentDataModel parent) : base(parent)
		{ }

		/// <summary>
		/// A zero price passes validation here.
		/// </summary>
		[System.ComponentModel.DataAnnotations.Range(0d, double.MaxValue, ErrorMessage = "Цена должна быть >= 0")]
		[Required(ErrorMessage = "Необходимо указать цену")]
		public override decimal Price
		{
			get { return _price; }
			set { SetPrice(value); }
		}
	}
}
