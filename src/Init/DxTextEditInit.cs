/*
 * Makes every DevExpress TextEdit select all its text when it gets focus, using one class-wide
 * handler; the _inited flag makes repeated Init calls return early.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;

namespace Alnotor.RFID.KIZ.WPF.Init
{
    public static class DxTextEditInit
    {
        private static bool _inited = false;

        public static void Init()
        {
            if (_inited)
            {
                return;
            }

            EventManager.RegisterClassHandler(typeof(TextEdit), TextEdit.GotFocusEvent, new RoutedEventHandler(TextEdit_GotFocusEvent));
            _inited = true;
        }

        private static void TextEdit_GotFocusEvent(object sender, RoutedEventArgs e)
        {
            TextEdit edit = (TextEdit)sender;
            // Queued on the dispatcher rather than run at once, so SelectAll runs only after the
            // focus event has been handled.
            edit.Dispatcher.BeginInvoke((Action)(() => edit.SelectAll()));
        }
    }
}
