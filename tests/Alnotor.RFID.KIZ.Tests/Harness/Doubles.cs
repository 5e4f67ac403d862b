using System;
using System.Collections.Generic;
using System.Waf.Applications.Services;
using Alnotor.RFID.KIZ.WPF.Services;

namespace Alnotor.RFID.KIZ.Tests.Harness
{
    /// <summary>
    /// Records the messages and answers the questions with Answer.
    /// </summary>
    public class TestMessageService : IMessageService
    {
        public readonly List<string> Messages = new List<string>();
        public bool Answer = true;

        public void ShowMessage(object owner, string message) => Messages.Add(message);
        public void ShowWarning(object owner, string message) => Messages.Add(message);
        public void ShowError(object owner, string message) => Messages.Add(message);
        public bool ShowYesNoQuestion(object owner, string message) { Messages.Add(message); return Answer; }
        public bool ShowOKCancelQuestion(object owner, string message) { Messages.Add(message); return Answer; }
    }

    /// <summary>
    /// Runs everything at once on the calling thread, in place of the UI dispatcher.
    /// </summary>
    public class InlineDispatcherService : IDispatcherService
    {
        public void InvokeSilent(Action action) => action();
        public T InvokeSilent<T>(Func<T> action) => action();
        public void Invoke(string title, string message, Action action) => action();
        public void SetPercent(double value) { }
        public void BeginInvoke(Action action) => action();
    }

    /// <summary>
    /// Runs the work at once, in place of the waiting window.
    /// </summary>
    public class InlineWaitingService : IWaitingService
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public readonly List<string> Info = new List<string>();

        public void Begin(string title, string message, bool canClose = true) { Title = title; Message = message; }
        public void End() { }
        public void Run(string title, string message, Action<IWaitingService> action, bool canClose = true) { Begin(title, message); action(this); }
        public void SetPercent(double value) { }
        public void AddInfo(string line) => Info.Add(line);
        public void Dispose() { }
    }
}

namespace Alnotor.RFID.KIZ.Tests.Harness
{
    using System.Waf.Applications.Services;

    /// <summary>
    /// Answers a save dialog with FileName; null is a cancelled dialog.
    /// </summary>
    public class TestFileDialogService : IFileDialogService
    {
        public string FileName;

        public FileDialogResult ShowSaveFileDialog(object owner, FileType fileType, string defaultFileName)
        {
            return new FileDialogResult(FileName, fileType);
        }
    }
}
