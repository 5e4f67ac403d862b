/*
 * Event data holding the collection of dress models passed to the constructor; the property cannot
 * be reassigned from outside.
 */
using System;
using System.Collections.Generic;

using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.IO;

namespace Alnotor.RFID.KIZ.WPF.Services
{
   public class NewGTINEventArgs : EventArgs
   {
      public NewGTINEventArgs(ICollection<DressModel> dressModels)
      {
         DressModels = dressModels;
      }

      public ICollection<DressModel> DressModels { get; private set; }
   }
}
