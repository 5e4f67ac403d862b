/*
 * List of the marking sessions: open one, add an empty one, delete an empty one.
 */
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using System.Windows;

namespace Alnotor.RFID.KIZ.WPF.View.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для MarkingDocumentsView.xaml
    /// </summary>
    public partial class MarkingDocumentsView : Window, IMarkingDocuments
    {
        public MarkingDocumentsView()
        {
            InitializeComponent();
        }

        public bool? ShowDialog(object owner)
        {
            return DialogHelper.ShowDialog(this, owner);
        }
    }
}
