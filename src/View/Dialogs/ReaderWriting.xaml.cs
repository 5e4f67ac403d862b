/*
 * Window shown while a KIZ is written to an RFID tag: what to do, how the writing goes, and a button to stop it.
 */
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using System.Windows;

namespace Alnotor.RFID.KIZ.WPF.View.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для ReaderWriting.xaml
    /// </summary>
    public partial class ReaderWriting : Window, IReaderWriting
    {
        public ReaderWriting()
        {
            InitializeComponent();
        }

        public bool? ShowDialog(object owner)
        {
            return DialogHelper.ShowDialog(this, owner);
        }
    }
}
