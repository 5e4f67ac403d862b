/*
 * Screen of the model import from an Excel file of the GS1 template (ImportDressModelsViewModel).
 */
using System.Windows.Controls;
using Alnotor.RFID.KIZ.WPF.View.Abstract;

namespace Alnotor.RFID.KIZ.WPF.View.Import
{
    /// <summary>
    /// Логика взаимодействия для ImportDressModels.xaml
    /// </summary>
    public partial class ImportDressModels : UserControl, IImportDressModels
    {
        public ImportDressModels()
        {
            InitializeComponent();
        }
    }
}
