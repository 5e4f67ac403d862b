/*
 * Declares a waiting indicator that is bracketed by Begin and End. A Run form passes the service
 * itself to the action. It also offers percent, title, message and info-line updates, and it is
 * startup-aware and disposable.
 */
using Alnotor.RFID.KIZ.WPF.View;
using System;
using System.Windows;

namespace Alnotor.RFID.KIZ.WPF.Services
{
    public interface IWaitingService : INeedStartup, IDisposable
    {
        void Begin(string title, string message, bool canClose = true);
        void End();
        void Run(string title, string message, Action<IWaitingService> action, bool canClose = true);
        void SetPercent(double value);
        string Title { get; set; }
        string Message { get; set; }
        void AddInfo(string line);
    }
}
