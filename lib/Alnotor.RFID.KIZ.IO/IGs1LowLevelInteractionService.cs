using Alnotor.Core;

namespace Alnotor.RFID.KIZ.IO
{
    /// <summary>
    /// Обмен файлами моделей с сервисом GS1 (присвоение GTIN). Вход - GLN участника и пароль.
    /// Ошибки связи при загрузке и выгрузке - WebException.
    /// </summary>
    public interface IGs1LowLevelInteractionService
    {
        /// <summary>
        /// Пауза перед скачиванием результата, мс (сервису нужно время на обработку файла).
        /// </summary>
        int SleepBeforeDownload { get; set; }

        /// <summary>
        /// Проверка входа; false - сервис недоступен или GLN/пароль не подходят.
        /// </summary>
        bool Test(string gln, string password);

        /// <summary>
        /// Отправляет файл моделей (xlsx) на присвоение GTIN; его имя без расширения - имя задания.
        /// </summary>
        bool UploadImport(string gln, string password, string pathToExportFile);

        /// <summary>
        /// Скачивает результат задания fileName (файл моделей с GTIN) в pathToImportFile; false -
        /// результата ещё нет.
        /// </summary>
        bool DownloadImport(string gln, string password, string fileName, string pathToImportFile, ILog log);

        /// <summary>
        /// Заказывает выгрузку всего каталога участника; возвращает имя файла выгрузки или пусто,
        /// если заказ не принят.
        /// </summary>
        string RequestExportAndReturnFileName(string gln, string password);

        /// <summary>
        /// Скачивает выгрузку каталога fileName в pathToImportFile; false - выгрузки ещё нет.
        /// </summary>
        bool DownloadExport(string gln, string password, string fileName, string pathToImportFile);
    }
}
