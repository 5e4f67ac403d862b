/*
 * Wraps a database document for a document-exchange list, forwarding its date, type, title and row
 * count and exposing save-XML and send commands. Each instance takes a sequential Id from a static
 * counter and records it in a static map keyed by document. ParentId uses that map to turn a child
 * document's Parent into the Id of the model built for that parent, which gives the list its tree
 * shape. Save and send are offered only for documents that implement ICanExchangeWithGism.
 */
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.Abstract;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Waf.Applications;
using System.Windows.Input;

namespace Alnotor.RFID.KIZ.WPF.DataModels
{
	public class DocExchangeDataModel : DataModel
	{
		private static int _lastDocDataModelId = 0;
		/// <summary>
		/// Shared by all instances; if the same document is wrapped twice, the map keeps the Id of
		/// the later model.
		/// </summary>
		private static Dictionary<IDocument, int> _allCreatedDataModelIds = new Dictionary<IDocument, int>();

		private readonly IDocument _dbDoc;
		private readonly Action<DocExchangeDataModel> _sendCommandAction;

		/// <summary>
		/// Ids start at 0 and grow by one per instance, so the third model gets 2; this leaves -1
		/// free to mean "no parent" in ParentId.
		/// </summary>
		public int Id { get; } = _lastDocDataModelId++;

		public DocExchangeDataModel(IDocument dbDoc, ICommand saveXmlCommand, Action<DocExchangeDataModel> sendCommandAction)
		{
			this._dbDoc = dbDoc;
			this._sendCommandAction = sendCommandAction;

			this.SaveXmlCommand = saveXmlCommand;
			this.SendCommand = new RelayCommand<DocExchangeDataModel>(this.Send);

			_allCreatedDataModelIds[dbDoc] = this.Id;
		}

		private void Send(DocExchangeDataModel dm)
		{
			// The caller-supplied action does the actual sending; this model only raises the
			// change notification that follows it.
			_sendCommandAction(dm);
			// Если отправили на сервер, меняется документ обмена документ, перестраиваем дерево с учетом изменений
			this.RaisePropertyChanged(() => this.ExchangeDocument);
		}

		/// <summary>
		/// Модель документа
		/// </summary>
		public IDocument Document
		{
			get { return _dbDoc; }
		}

		/// <summary>
		/// Модель документа обмена
		/// </summary>
		public MarkirovkaExchangeDocument ExchangeDocument
		{
			get
			{
				if(_dbDoc is ICanExchangeWithGism)
					return (_dbDoc as ICanExchangeWithGism).LastExchangeDocument;
				return null;
			}
		}

		public DateTime CreateDateTime
		{
			get { return _dbDoc.CreateDateTime; }
		}

		public string DocumentTypeString
		{
			get { return _dbDoc.DocumentTypeString; }
		}

		public string DocumentTitle
		{
			get { return _dbDoc.DocumentTitle; }
		}

		public int RowCount
		{
			get { return _dbDoc.RowCount; }
		}

		/// <summary>
		/// Можно ли сохранять xml файл по документу
		/// </summary>
		public bool CanSaveXml
		{
			get { return _dbDoc is ICanExchangeWithGism; }
		}

		/// <summary>
		/// Можно ли отправлять документ в ГИСМ
		/// </summary>
		public bool CanSend
		{
			get { return _dbDoc is ICanExchangeWithGism; }
		}

		/// <summary>
		/// ID родительского документа. Нужен для построения дерева
		/// </summary>
		public int ParentId
		{
			get
			{
				if (_dbDoc is ICanExchangeWithGismChild)
				{
					var parent = (_dbDoc as ICanExchangeWithGismChild).Parent;
					// A null parent, or a parent whose model has not been created yet, falls
					// through to -1, so a child wrapped before its parent shows as a root.
					if (parent != null && _allCreatedDataModelIds.ContainsKey((IDocument)parent))
						return _allCreatedDataModelIds[(IDocument)parent];
				}
				return -1;
			}
		}

		public ICommand SaveXmlCommand { get; }

		public ICommand SendCommand { get; }
	}
}
