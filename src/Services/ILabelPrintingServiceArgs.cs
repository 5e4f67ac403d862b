/*
 * Declares printing with an optional PrintArgs that defaults to null, and returns a PrintArgs
 * value.
 */
using Alnotor.Reporting;
using System.Collections.Generic;

namespace Alnotor.RFID.KIZ.WPF.Services
{
    public interface ILabelPrintingServiceArgs
    {
        PrintArgs Print(IEnumerable<object> source, string pathToTemplate, PrintArgs args = null);
    }
}
