using System;

namespace Alnotor.RFID.KIZ.DB.Abstract
{
    /// <summary>
    /// A document locked against changes, with the moment it was locked.
    /// </summary>
    public interface ILockable
    {
        bool IsLocked { get; set; }

        DateTime? LockDateTime { get; set; }
    }
}
