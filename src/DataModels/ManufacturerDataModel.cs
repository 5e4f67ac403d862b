/*
 * Wraps a manufacturer record with edit and delete actions; the select and copy commands stay
 * null.
 */
using System;

namespace Alnotor.RFID.KIZ.WPF.DataModels
{

    public class ManufacturerDataModel : DataModelBase<DB.Manufacturer>
    {
        public ManufacturerDataModel(DB.Manufacturer item, Action<DB.Manufacturer> edit, Action<DB.Manufacturer> delete) : base(item, edit, delete)
        {

        }
    }
}
