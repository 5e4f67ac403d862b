using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.KIZ;
using Alnotor.RFID.KIZ.DB.MoveCommits;
using Alnotor.RFID.KIZ.DB.Moves;
using Alnotor.RFID.KIZ.DB.Sales;
using Alnotor.RFID.KIZ.DB.Sales.GISM;

namespace Alnotor.RFID.KIZ.IO
{
    /// <summary>
    /// XML-документы для системы Маркировка. Каждый метод пишет документ в папку pathToExport и
    /// возвращает путь к файлу.
    /// </summary>
    public interface IExportService
    {
        /// <summary>
        /// Маркировка (и повторная маркировка, перекодировка) КИЗ.
        /// </summary>
        /// <param name="gln">GLN отправителя</param>
        /// <param name="exportTemplatesFolder">Папка шаблонов выгрузки профиля</param>
        /// <param name="pathToExport">Папка, куда пишется документ</param>
        /// <param name="document">Сеанс маркировки</param>
        string Export(string gln, string exportTemplatesFolder, string pathToExport, MarkingSession document);

        string ExportSales(string gln, string exportTemplatesFolder, string pathToExport, SaleDocument document);

        string ExportMoves(string gln, string exportTemplatesFolder, string pathToExport, MoveDocument document);

        string ExportMoveCommitSigns(string gln, string exportTemplatesFolder, string pathToExport, MoveCommitSignsDocument document);

        string ExportMoveOrderCommit(string gln, string exportTemplatesFolder, string pathToExport, MoveOrderCommitDocument document);

        string ExportMoveOrderCancel(string gln, string exportTemplatesFolder, string pathToExport, MoveOrderCancelDocument document);

        string ExportSignDetail(string gln, string exportTemplatesFolder, string pathToExport, SignDetail document);

        string ExportKIZReject(string gln, string exportTemplatesFolder, string pathToExport, RejectKizDocument document);

        string ExportKIZRejectMarked(string gln, string exportTemplatesFolder, string pathToExport, RejectMarkedKizDocument document);

        string ExportSaleReturn(string gln, string exportTemplatesFolder, string pathToExport, ReturnSigns document);
    }
}
