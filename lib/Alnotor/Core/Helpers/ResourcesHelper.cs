using System.IO;
using System.Reflection;

namespace Alnotor.Core.Helpers
{
    public static class ResourcesHelper
    {
        /// <summary>
        /// Текст встроенного ресурса сборки (полное имя ресурса, кодировка по метке BOM, иначе UTF-8).
        /// </summary>
        public static string GetAsString(Assembly assembly, string resourceName)
        {
            using (var stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                    throw new FileNotFoundException("Нет встроенного ресурса " + resourceName + " в сборке " + assembly.GetName().Name);
                using (var reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }
        }
    }
}
