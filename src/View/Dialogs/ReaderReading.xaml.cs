/*
 * Window shown while an RFID tag is read: what to do, why a tag was refused, and a button to stop reading.
 */
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using System.Windows;

namespace Alnotor.RFID.KIZ.WPF.View.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для ReaderReading.xaml
    /// </summary>
    public partial class ReaderReading : Window, IReaderReading
    {
        public ReaderReading()
        {
            InitializeComponent();
        }

        public bool? ShowDialog(object owner)
        {
            return DialogHelper.ShowDialog(this, owner);
        }
    }
}
