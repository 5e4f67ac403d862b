/*
 * An incoming shipment shown as a dialog of the shell. Everything is bound to
 * IncomingMovesDocumentViewModel; the scanner box and the RFID reader are behaviours in the
 * markup.
 */
using System.Windows.Controls;
using Alnotor.RFID.KIZ.WPF.View.Abstract.Moves;

namespace Alnotor.RFID.KIZ.WPF.View.Moves
{
    /// <summary>
    /// Логика взаимодействия для IncomingMovesDocumentView.xaml
    /// </summary>
    public partial class IncomingMovesDocumentView : UserControl, IIncomingMovesDocumentView
    {
        public IncomingMovesDocumentView()
        {
            InitializeComponent();
        }
    }
}
