using System.Linq;

namespace Alnotor.Excel
{
    public static class FileNameNormalizer
    {
        /// <summary>
        /// Символы, недопустимые в именах файлов Windows, и управляющие символы.
        /// </summary>
        static readonly char[] InvalidChars = "\\/:*?\"<>|".ToCharArray();

        /// <summary>
        /// Заменяет в имени файла недопустимые символы на "_".
        /// </summary>
        public static string NormalizeFileNameString(string name)
        {
            return new string(name.Select(c => c < ' ' || InvalidChars.Contains(c) ? '_' : c).ToArray());
        }
    }
}
