/*
 * A licence page whose code-behind only loads its markup and serves as the ILicense
 * implementation.
 */
using System.Waf.Applications;
using System.Windows.Controls;

namespace Alnotor.RFID.KIZ.WPF.View
{
    /// <summary>
    /// Interaction logic for License.xaml
    /// </summary>
    public partial class License : UserControl, ILicense
    {
        public License()
        {
            InitializeComponent();
        }
    }
}
