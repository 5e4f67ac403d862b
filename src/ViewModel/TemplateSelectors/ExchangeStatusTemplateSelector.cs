/*
 * Picks the cell template for an exchange-status grid column from the row's DocExchangeDataModel.
 * A row with no exchange document shows the parent or unsended template; otherwise the document's
 * state decides. Items that are not grid cell data go to the default selector.
 */
using System.Windows;
using System.Windows.Controls;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.Abstract;
using Alnotor.RFID.KIZ.WPF.DataModels;
using DevExpress.Xpf.Grid;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.TemplateSelectors
{
	public class ExchangeStatusTemplateSelector : DataTemplateSelector
	{
		public ExchangeStatusTemplateSelector()
		{
		}

		/// <summary>
		/// Sets only the normal and unsended templates; the error and parent templates must be
		/// assigned through their properties.
		/// </summary>
		public ExchangeStatusTemplateSelector(DataTemplate normalTemplate, DataTemplate unsendedTemplate)
		{
			NormalTemplate = normalTemplate;
			UnsendedTemplate = unsendedTemplate;
		}

		public DataTemplate NormalTemplate { get; set; }
		public DataTemplate UnsendedTemplate { get; set; }
		public DataTemplate ErrorTemplate { get; set; }
		public DataTemplate WaitPrevTemplate { get; set; }
		public DataTemplate ParentTemplate { get; set; }

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			var editGridData = item as EditGridCellData;

			if (editGridData != null)
			{
				var dataModel = editGridData.RowData?.Row as DocExchangeDataModel;
				var exchangeDocument = dataModel?.ExchangeDocument;

				// A missing row model also lands here, because the null-conditional chain leaves
				// exchangeDocument null, so that row gets UnsendedTemplate.
				if (exchangeDocument == null)
				{
					if (dataModel?.Document is IParentDocument)
					{
						return ParentTemplate;
					}

					return UnsendedTemplate;
				}

				// The Unsended and Error states get their own templates; any other state
				// uses the normal template.
				if (exchangeDocument.State == MarkirovkaExchangeDocumentStates.Unsended)
				{
					return UnsendedTemplate;
				}

				if (exchangeDocument.State == MarkirovkaExchangeDocumentStates.Error)
				{
					return ErrorTemplate;
				}

				return NormalTemplate;
			}

			return base.SelectTemplate(item, container);
		}
	}
}
