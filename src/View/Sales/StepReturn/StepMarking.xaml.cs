/*
 * Step 2 of the return position master: hosts the marking screen that PositionMasterVM makes
 * (MarkingView). SalesReturnDocumentViewModel creates it and sets itself as the data context.
 */
using System.Waf.Applications;
using System.Windows.Controls;

namespace Alnotor.RFID.KIZ.WPF.View.Sales.StepReturn
{
    /// <summary>
    /// Логика взаимодействия для StepMarking.xaml
    /// </summary>
    public partial class StepMarking : UserControl, IView
    {
        public StepMarking()
        {
            InitializeComponent();
        }
    }
}
