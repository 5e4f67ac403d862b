/*
 * Wraps a Color for display, handing it, its edit, delete and select commands and the
 * HasModelState value to FieldDataModel.
 */
using Alnotor.RFID.KIZ.DB;
using System.Windows.Input;

namespace Alnotor.RFID.KIZ.WPF.DataModels
{
	/// <summary> Модель справочника "Цвет" для отображения </summary>
	public class ColorDataModel : FieldDataModel<Color>
	{
		public ColorDataModel(Color color, ICommand edit, ICommand delete, ICommand select, HasModelState hasModel)
			: base(color, edit, delete, select, hasModel) { }
	}
}
