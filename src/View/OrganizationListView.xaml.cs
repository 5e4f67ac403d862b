/*
 * Hosts the organization grid as a user control; Print sends the grid's view to PrintHelper with a
 * fixed title for the printout.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;    
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;

namespace Alnotor.RFID.KIZ.WPF.View
{
    /// <summary>
    /// Interaction logic for OrganizationListView.xaml
    /// </summary>
    public partial class OrganizationListView : UserControl, IOrganizationListView
    {
        public OrganizationListView()
        {
            InitializeComponent();
        }

        public void Print()
        {
            PrintHelper.PrintGrid(grid.View, "Контрагенты");
        }
    }
}
