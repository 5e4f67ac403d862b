/*
 * The positions of one marking session, with adding an already marked KIZ, removing a position,
 * the XML export and the labels.
 */
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract.Marking;
using System.Windows;

namespace Alnotor.RFID.KIZ.WPF.View.Marking
{
    /// <summary>
    /// Логика взаимодействия для MarkingPositionsView.xaml
    /// </summary>
    public partial class MarkingPositionsView : Window, IMarkingPositionsView
    {
        public MarkingPositionsView()
        {
            InitializeComponent();
        }

        public bool? ShowDialog(object owner)
        {
            return DialogHelper.ShowDialog(this, owner);
        }
    }
}
