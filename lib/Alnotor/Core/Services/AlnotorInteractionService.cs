namespace Alnotor.Core.Services
{
    /// <summary>
    /// Связь программы со службами разработчика. Программа только регистрирует её в контейнере.
    /// </summary>
    public interface IAlnotorInteractionService
    {
    }

    public class AlnotorInteractionService : IAlnotorInteractionService
    {
    }
}
