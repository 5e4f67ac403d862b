using System.Threading;

namespace Alnotor.Core
{
    public static class TimerExtensions
    {
        /// <summary>
        /// Запускает таймер один раз через dueTime мс (повторный вызов переносит срабатывание).
        /// </summary>
        public static void Set(this Timer timer, int dueTime)
        {
            timer.Change(dueTime, Timeout.Infinite);
        }
    }
}
