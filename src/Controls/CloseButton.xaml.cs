/*
 * A Button subclass whose look comes from its XAML part, which InitializeComponent loads in the
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace Alnotor.RFID.KIZ.WPF.Controls
{
    /// <summary>
    /// Interaction logic for CloseButton.xaml
    /// </summary>
    public partial class CloseButton : Button
    {
        public CloseButton()
        {
            this.InitializeComponent();
        }
    }
}
