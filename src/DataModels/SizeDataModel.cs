/*
 * Wraps a Size in the shared field view model, passing its edit, delete and select commands and
 * model state straight to the base.
 */
using Alnotor.RFID.KIZ.DB;
using System.Windows.Input;

namespace Alnotor.RFID.KIZ.WPF.DataModels
{
  public class SizeDataModel : FieldDataModel<Size>
  {
    public SizeDataModel(Size size, ICommand edit, ICommand delete, ICommand select, HasModelState hasModel)
      : base(size, edit, delete, select, hasModel)
    {
    }
  }
}
