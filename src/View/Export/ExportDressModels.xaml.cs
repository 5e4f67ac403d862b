/*
 * Screen of the model export to an Excel file for GS1 and to the data-collection terminal
 * (ExportDressModelsViewModel).
 */
using System.Windows.Controls;
using Alnotor.RFID.KIZ.WPF.View.Abstract;

namespace Alnotor.RFID.KIZ.WPF.View.Export
{
    /// <summary>
    /// Логика взаимодействия для ExportDressModels.xaml
    /// </summary>
    public partial class ExportDressModels : UserControl, IExportDressModels
    {
        public ExportDressModels()
        {
            InitializeComponent();
        }
    }
}
