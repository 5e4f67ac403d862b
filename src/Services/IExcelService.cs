/*
 * Exports a move document in Torg12 form, returning a sequence of strings.
 */
namespace Alnotor.RFID.KIZ.WPF.Services
{
    using System.Collections.Generic;
    using Alnotor.RFID.KIZ.DB.Moves;

    public interface IExcelService
    {
        IEnumerable<string> ExportTorg12(MoveDocument moveDocument);
    }
}
