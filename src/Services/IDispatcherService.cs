/*
 * Runs actions through a dispatcher: silently with or without a result, with a title and message,
 * or via BeginInvoke. It also sets a percentage.
 */
namespace Alnotor.RFID.KIZ.WPF.Services
{
    using System;

    public interface IDispatcherService
    {
        void InvokeSilent(Action action);
        T InvokeSilent<T>(Func<T> action);
        void Invoke(string title, string message, Action action);
        void SetPercent(double value);
        void BeginInvoke(Action action);
    }
}
