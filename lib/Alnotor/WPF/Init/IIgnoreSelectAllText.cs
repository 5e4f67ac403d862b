namespace Alnotor.WPF.Init
{
    /// <summary>
    /// Отметка поля ввода, текст которого не выделяется целиком при получении фокуса.
    /// </summary>
    public interface IIgnoreSelectAllText
    {
    }
}
