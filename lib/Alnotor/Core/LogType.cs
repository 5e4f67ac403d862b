namespace Alnotor.Core
{
    /// <summary>
    /// Уровень записи журнала; по нему Alnotor.Log.Initialize отсекает лишнее.
    /// </summary>
    public enum LogType
    {
        Debug,
        Info,
        Error,
    }
}
