/*
 * Dialog listing the stock movements of an item, or of the whole database when shown as a screen.
 * RemainMovementViewModel undoes the movement chosen in the grid.
 */
using System.Windows;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;

namespace Alnotor.RFID.KIZ.WPF.View.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для RemainMovementView.xaml
    /// </summary>
    public partial class RemainMovementView : Window, IRemainMovementView
    {
        public RemainMovementView()
        {
            InitializeComponent();
        }

        public bool? ShowDialog(object owner)
        {
            return DialogHelper.ShowDialog(this, owner);
        }
    }
}
