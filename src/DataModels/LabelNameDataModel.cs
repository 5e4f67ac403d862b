/*
 * Wraps a label name record with edit and delete actions; select and copy stay null.
 */
using System;

namespace Alnotor.RFID.KIZ.WPF.DataModels
{

    public class LabelNameDataModel : DataModelBase<DB.LabelName>
    {
        public LabelNameDataModel(DB.LabelName item, Action<DB.LabelName> edit, Action<DB.LabelName> delete) : base(item, edit, delete)
        {

        }
    }
}
