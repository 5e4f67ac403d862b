/*
 * Stand-in for DevExpress.Xpf.Editors.TextEdit and CheckEdit: WPF's TextBox and CheckBox under the
 * DevExpress names (xmlns "http://schemas.devexpress.com/winfx/2008/xaml/editors"). Everything the
 * program uses of them (Text, CaretIndex, SelectAll, GotFocusEvent, CommandParameter, the Checked
 * and Unchecked events) is the WPF control's own.
 */
using System.Windows.Controls;

namespace DevExpress.Xpf.Editors
{
    /// <summary>
    /// A text editor: a TextBox.
    /// </summary>
    public class TextEdit : TextBox
    {
    }

    /// <summary>
    /// A check box editor: a CheckBox.
    /// </summary>
    public class CheckEdit : CheckBox
    {
    }
}
