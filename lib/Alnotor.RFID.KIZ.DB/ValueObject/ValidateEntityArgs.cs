using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;

namespace Alnotor.RFID.KIZ.DB.ValueObject
{
    /// <summary>
    /// What Context.Saving tells: the added, changed and deleted entries about to be saved, when,
    /// and from where the save was called.
    /// </summary>
    public class ValidateEntityArgs : EventArgs
    {
        public IEnumerable<DbEntityEntry> Changes { get; set; }

        public DateTime Timestamp { get; set; }

        public string StackTrace { get; set; }
    }
}
