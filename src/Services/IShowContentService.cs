/*
 * Declares showing a view as main content or as a dialog, either with or without a title, and
 * closing it. ShowContent is the event for observing these requests, and ShowContentMode names the
 * same two placements.
 */
using System;
using System.IO.Ports;
using System.Windows;
using Alnotor.RFID.KIZ.WPF.View;

namespace Alnotor.RFID.KIZ.WPF.Services
{
    public interface IShowContentService
    {
        void ShowAsMain(object view);
        void ShowDialog(object view);
        void Close(object view);
        void ShowAsMain(object view, string title);
        void ShowDialog(object view, string title);
        event EventHandler<ShowContentEventArgs> ShowContent;
    }

    public enum ShowContentMode
    {
        ShowAsMain,
        ShowAsDialog
    }
}
