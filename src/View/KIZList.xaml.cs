/*
 * Grid view of the marks list that hands its grid to helpers that refresh it, save and restore its
 * layout as a string, and print it.
 */
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Alnotor.RFID.KIZ.WPF.View
{
    /// <summary>
    /// Логика взаимодействия для KIZList.xaml
    /// </summary>
    public partial class KIZList : IKIZList
    {
        public KIZList()
        {
            InitializeComponent();
        }

        public void RefreshList()
        {
            this.grid.RefreshData();
        }

        public void LoadView(String view)
        {
            // Takes a string produced earlier by SaveView.
            GridHelper.LoadView(grid, view);
        }

        public String SaveView()
        {
            return GridHelper.SaveView(grid);
        }

        public void Print()
        {
            PrintHelper.PrintGrid(grid.View, "Сейф");
        }
    }
}
