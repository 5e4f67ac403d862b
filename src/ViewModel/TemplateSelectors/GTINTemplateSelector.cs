/*
 * Chooses a grid cell template by whether the cell has a value: a null value gets
 * WithoutGtinTemplate, and any other value gets WithGtinTemplate when it is set.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.TemplateSelectors
{
	public class GTINTemplateSelector : DataTemplateSelector
	{
		public GTINTemplateSelector ()
		{
		}

		public GTINTemplateSelector(DataTemplate withoutGtinTemplate, DataTemplate withGtinTemplate)
		{
			WithoutGtinTemplate = withoutGtinTemplate;
			WithGtinTemplate = withGtinTemplate;
		}
		public DataTemplate WithoutGtinTemplate { get; set; }
		public DataTemplate WithGtinTemplate { get; set; }

		public override DataTemplate SelectTemplate (object item, DependencyObject container)
		{
			var editGridData = item as EditGridCellData;

			if (editGridData != null) {
				if (editGridData.Value == null) {
					return WithoutGtinTemplate;
				} else {
					// With no WithGtinTemplate assigned, a non-null value falls through to the
					// base selector's default.
					if (WithGtinTemplate != null) {
						return WithGtinTemplate;
					}
				}
			}

			return base.SelectTemplate (item, container);
		}
	}
}
