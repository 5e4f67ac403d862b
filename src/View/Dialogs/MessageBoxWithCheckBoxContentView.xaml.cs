/*
 * Message window exposed through IMessageBoxWithCheckBoxView. It sets its own owner and then
 * blocks in Window.ShowDialog; the other interface members forward to Window.
 */
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Alnotor.RFID.KIZ.WPF.View.Dialogs {
  public partial class MessageBoxWithCheckBoxContentView : IMessageBoxWithCheckBoxView {
    public MessageBoxWithCheckBoxContentView () {
      InitializeComponent();
    }

    public bool? ShowDialog (Object owner) {
      // The "as" cast gives null for any owner that is not a Window, so the dialog then opens with
      // no owner instead of throwing.
      Owner = owner as Window;
      return ShowDialog();
    }

    private void Hyperlink_Click (Object sender, RoutedEventArgs e) {
    }

     void IDialogView.Close() {
      Close();
    }

     bool? IDialogView.DialogResult {
       get { return DialogResult; }
       set { DialogResult = value; }
    }

    event EventHandler IDialogView.Closed {
      add { base.Closed += value; }
      remove { base.Closed -= value; }
    }

    object System.Waf.Applications.IView.DataContext {
      get { return this.DataContext; }
      set { this.DataContext = value; }
    }
  }
}
