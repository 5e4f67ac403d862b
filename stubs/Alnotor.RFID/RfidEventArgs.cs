/*
 * Stand-in for the event arguments of the RFID reader driver: the tags a read reports and the state
 * of the reader's trigger button (see RfidReader).
 */
using System;
using System.Collections.Generic;

namespace Alnotor.RFID
{
    public class RfidReadEventArgs : EventArgs
    {
        public RfidReadEventArgs(IEnumerable<RfidTag> tags)
        {
            Tags = tags;
        }

        public IEnumerable<RfidTag> Tags { get; }
    }

    public class RfidButtonEventArgs : EventArgs
    {
        public RfidButtonEventArgs(ButtonState state)
        {
            State = state;
        }

        public ButtonState State { get; }
    }

    public enum ButtonState
    {
        Pressed,
        Released
    }
}
