/*
 * Stand-in for the error of the RFID reader driver when a tag's memory is locked against writing
 * (see RfidReader.WriteEPCUIIforTID).
 */
using System;

namespace Alnotor.RFID
{
    public class RfidMemoryLockedException : Exception
    {
        public RfidMemoryLockedException(string message)
            : base(message)
        {
        }
    }
}
