/*
 * Declares a single parameterless Import operation with no result or callbacks.
 */
namespace Alnotor.RFID.KIZ.WPF.Services
{
    public interface IImportTsdMarkingDocumentService
    {
        void Import();
    }
}
