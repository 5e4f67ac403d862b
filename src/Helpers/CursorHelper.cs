using System.Windows.Input;

namespace Alnotor.RFID.KIZ.WPF.Helpers
{
    /// <summary>
    /// Shows the wait cursor over the whole application during a long operation.
    /// </summary>
    public static class CursorHelper
    {
        public static void SetWaitCursor()
        {
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public static void ResetCursor()
        {
            Mouse.OverrideCursor = null;
        }
    }
}
