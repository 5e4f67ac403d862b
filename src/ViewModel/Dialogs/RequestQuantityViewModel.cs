/*
 * Dialog for entering an Int32 quantity on top of DialogBox. It maps the OK outcome to true and
 * cancel to false.
 */
using System;

using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;

using Alnotor.RFID.KIZ.WPF.View.Abstract;
using System.Windows.Controls;


namespace Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs
{
  //Ввод числа
  public class RequestQuantityViewModel : DialogBox<IRequestQuantityView, Int32>
  {
    public RequestQuantityViewModel(IRequestQuantityView view) : base(view)
    {
    }

    protected override bool? GetCancelResult()
    {
      return false;
    }

    protected override bool? GetOkResult()
    {
      return true;
    }
  }
}
