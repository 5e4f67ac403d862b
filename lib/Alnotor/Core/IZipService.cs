namespace Alnotor.Core
{
    /// <summary>
    /// Упаковка файлов в zip-архив.
    /// </summary>
    public interface IZipService
    {
        /// <summary>
        /// Создаёт (перезаписывает) архив zipFileName с файлами files в корне.
        /// </summary>
        void ToZip(string zipFileName, string[] files);
    }
}
