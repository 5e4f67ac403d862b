/*
 * Wraps a fur type record with edit and delete actions; select and copy stay null.
 */
using System;

namespace Alnotor.RFID.KIZ.WPF.DataModels
{

    public class FurTypeDataModel : DataModelBase<DB.FurType>
    {
        public FurTypeDataModel(DB.FurType item, Action<DB.FurType> edit, Action<DB.FurType> delete) : base(item, edit, delete)
        {

        }
    }
}
