/*
 * Settings user control whose code-behind only loads its markup and lets callers hold it through
 * the ISettings interface.
 */
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using System.Windows.Controls;

namespace Alnotor.RFID.KIZ.WPF.View
{
    /// <summary>
    /// Логика взаимодействия для Settings.xaml
    /// </summary>
    public partial class Settings : UserControl, ISettings
    {
        public Settings()
        {
            InitializeComponent();
        }
    }
}
