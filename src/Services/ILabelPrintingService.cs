/*
 * Declares preview and print of untyped source objects against a template file path. Neither
 * operation returns a result.
 */
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using System.Collections.Generic;

namespace Alnotor.RFID.KIZ.WPF.Services
{
    public interface ILabelPrintingService
    {
        void Preview(IEnumerable<object> source, string pathToTemplate);
        void Print(IEnumerable<object> source, string pathToTemplate);
    }

}
