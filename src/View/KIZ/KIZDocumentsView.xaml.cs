/*
 * Code-behind with no logic of its own: the paired XAML holds only an empty Grid, and the class
 * runs InitializeComponent to satisfy IKIZDocumentsView.
 */
namespace Alnotor.RFID.KIZ.WPF.View.KIZ
{
    using System.Windows;
    using System.Windows.Controls;

    using Alnotor.RFID.KIZ.WPF.View.Abstract;

    /// <summary>
    /// Interaction logic for KIZDocumentsView.xaml
    /// </summary>
    public partial class KIZDocumentsView : UserControl, IKIZDocumentsView
    {
        public KIZDocumentsView()
        {
            this.InitializeComponent();
        }
    }
}
