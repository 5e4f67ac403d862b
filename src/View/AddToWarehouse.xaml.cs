/*
 * The model reference book, also the template picker of "add to stock". It is shown inside the
 * main window (ShowAsTrainDialog); the grid layout is saved to and restored from the settings by
 * AddToWarehouseViewModel through SaveView and LoadView, and the grid is printed as it is shown.
 */
using System.Windows;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;

namespace Alnotor.RFID.KIZ.WPF.View
{
    /// <summary>
    /// Логика взаимодействия для AddToWarehouse.xaml
    /// </summary>
    public partial class AddToWarehouse : Window, IAddToWarehouse
    {
        public AddToWarehouse()
        {
            InitializeComponent();
        }

        public bool? ShowDialog(object owner)
        {
            return DialogHelper.ShowDialog(this, owner);
        }

        public void Print()
        {
            PrintHelper.PrintGrid(grid.View, "Справочник моделей");
        }

        public string SaveView()
        {
            return GridHelper.SaveView(grid);
        }

        public void LoadView(string view)
        {
            // Takes a string produced earlier by SaveView.
            GridHelper.LoadView(grid, view);
        }
    }
}
