/*
 * Exposes a GismStokedMarkedKizSyncItem for display as read-only values, reading the sign number
 * and TID from its Kiz and the GTIN, model name, full name and FromGism flag from its DressModel.
 */
using Alnotor.RFID.KIZ.DB;

namespace Alnotor.RFID.KIZ.WPF.DataModels
{
	public class GismKizSyncItemDataModel
	{
		private GismStokedMarkedKizSyncItem _kizSyncItem;

		public GismKizSyncItemDataModel(GismStokedMarkedKizSyncItem kizSyncItem)
		{
			_kizSyncItem = kizSyncItem;
		}

		public string Kiz
		{
			get
			{
				return _kizSyncItem.Kiz.SignNum;
			}
		}

		public string Tid
		{
			get { return _kizSyncItem.Kiz.SignTID; }
		}

		public string Gtin
		{
			get { return _kizSyncItem.DressModel.GTIN; }
		}

		public string ModelName
		{
			get { return _kizSyncItem.DressModel.ModelName; }
		}

		public string SpecDescription
		{
			get { return _kizSyncItem.DressModel.FullName; }
		}

		public bool ModelFromGism
		{
			get { return _kizSyncItem.DressModel.FromGism; }
		}
	}
}
