/*
 * Step 1 of the return position master. SalesReturnDocumentViewModel creates it (a new one on
 * each read of its View while in Step1) and sets itself as the data context.
 */
using System.Waf.Applications;
using System.Windows.Controls;

namespace Alnotor.RFID.KIZ.WPF.View.Sales
{
    /// <summary>
    /// Логика взаимодействия для StepChoose.xaml
    /// </summary>
    public partial class StepChoose : UserControl, IView
    {
        public StepChoose()
        {
            InitializeComponent();
        }
    }
}
