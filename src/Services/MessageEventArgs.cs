/*
 * Event data carrying one message text, set once through the constructor.
 */
using System;

namespace Alnotor.RFID.KIZ.WPF.Services
{
   public class MessageEventArgs : EventArgs
   {
      public MessageEventArgs(string message)
      {
         Message = message;
      }

		public string Message { get; private set; }
   }
}
