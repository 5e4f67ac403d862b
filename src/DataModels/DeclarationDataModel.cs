/*
 * Wraps a declaration record with edit and delete actions; the select and copy commands stay null.
 */
using System;

namespace Alnotor.RFID.KIZ.WPF.DataModels
{

    public class DeclarationDataModel : DataModelBase<DB.Declaration>
    {
        public DeclarationDataModel(DB.Declaration item, Action<DB.Declaration> edit, Action<DB.Declaration> delete) : base(item, edit, delete)
        {

        }
    }
}
