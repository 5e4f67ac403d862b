/*
 * Start screen view held through IStartScreen, whose code-behind only loads its markup.
 */
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using System.Windows;
using System.Windows.Controls;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;

namespace Alnotor.RFID.KIZ.WPF.View
{
    public partial class StartScreen : IStartScreen
    {
        public StartScreen()
        {
            InitializeComponent();
        }
    }
}
