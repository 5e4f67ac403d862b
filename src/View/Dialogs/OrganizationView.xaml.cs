/*
 * Modal organization window whose three text boxes accept only digits, dots and hyphens. Typed
 * input and pasted input both go through the same character check before WPF lets the text in; the
 * remaining interface members forward to Window.
 */
using System;
using System.Windows;
using System.Xml.Serialization;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.Properties;
using Alnotor.RFID.KIZ.WPF.View;
using DevExpress.Xpf.Bars;
using System.Windows.Input;
using System.Text.RegularExpressions;
using System.Data;
using System.Windows.Controls;
using Alnotor.RFID.KIZ.WPF.View.Abstract;

namespace Alnotor.RFID.KIZ.WPF.View.Dialogs {
  public partial class OrganizationView : IOrganizationView {
    public OrganizationView () {
      InitializeComponent();
    }

    public bool? ShowDialog(object owner) {
      return DialogHelper.ShowDialog(this, owner);
    }
    /// <summary>
    /// Marking PreviewTextInput as handled drops the typed characters before the TextBox inserts
    /// them. For example, typing "7" passes and typing "a" is discarded.
    /// </summary>
    private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
    {
      e.Handled = !IsTextAllowed(e.Text);
    }
    /// <summary>
    /// A paste is allowed only when it carries string data with no forbidden character. Any other
    /// paste is cancelled as a whole, so "12.5" pastes but "12,5" pastes nothing.
    /// </summary>
    private void PastingHandler(object sender, DataObjectPastingEventArgs e)
    {
      if (e.DataObject.GetDataPresent(typeof(System.String)))
      {
        String text = (String)e.DataObject.GetData(typeof(System.String));

        if (!IsTextAllowed(text))
        {
          e.CancelCommand();
        }
      }
      else
      {
        // Non-text clipboard content, such as an image or a file list, is always refused.
        e.CancelCommand();
      }
    }


    /// <summary>
    /// The pattern matches any run of characters outside 0-9, "." and "-". Only the character set
    /// is checked, not the format, so "-.5" passes and an empty string also passes.
    /// </summary>
    private static bool IsTextAllowed(string text)
    {
      Regex regex = new Regex("[^0-9.-]+"); 
      return !regex.IsMatch(text);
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
