/*
 * Window shown while the RFID readers are looked for; the search runs on another thread and its view model closes the window when it ends.
 */
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using System.Windows;

namespace Alnotor.RFID.KIZ.WPF.View.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для ReaderSearching.xaml
    /// </summary>
    public partial class ReaderSearching : Window, IReaderSearching
    {
        public ReaderSearching()
        {
            InitializeComponent();
        }

        public bool? ShowDialog(object owner)
        {
            return DialogHelper.ShowDialog(this, owner);
        }
    }
}
