/*
 * Wraps a BrandName for display, passing it and its edit and delete callbacks to DataModelBase.
 */
using Alnotor.RFID.KIZ.DB;
using System;

namespace Alnotor.RFID.KIZ.WPF.DataModels
{
	public class BrandNameDataModel : DataModelBase<BrandName>
	{
		public BrandNameDataModel(BrandName item, Action<BrandName> edit, Action<BrandName> delete) 
			: base(item, edit, delete)
		{ }
	}
}
