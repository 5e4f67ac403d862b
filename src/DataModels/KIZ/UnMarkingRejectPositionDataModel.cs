/*
 * Edits one position of a document that rejects unmarked KIZes, and keeps every KIZ in the
 * document tied to a single emission request whose number is held by the parent document model.
 * Setting Kiz checks the KIZ's request number against the document's: the first accepted KIZ fixes
 * the document's request, and a KIZ from another request is refused with a warning. Item loads the
 * stored KIZ and reason, and ApplyChanges writes the edited values back.
 */
using System;
using Alnotor.Core;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.KIZ;
using Alnotor.RFID.KIZ.WPF.Properties;
 using Alnotor.RFID.KIZ.WPF.ViewModel;
using System.Waf.Applications;
using System.Linq.Expressions;
using System.Waf.Applications.Services;
using System.ComponentModel.DataAnnotations;

namespace Alnotor.RFID.KIZ.WPF.DataModels.KIZ
{
    public class UnMarkingRejectPositionDataModel : DataModel
    {
        private RejectKizDocumentPosition _item;
		private KIZEntity _kiz;
	    /// <summary>
	    /// Parent document model; the Kiz setter reads and sets its EmitId.
	    /// </summary>
	    private UnMarkingRejectDataModel _docDataModel;

	    public UnMarkingRejectPositionDataModel(UnMarkingRejectDataModel unMarkingRejectDataModel)
	    {
		    _docDataModel = unMarkingRejectDataModel;
	    }

	    public string KIZString {
            get { return Kiz?.SignNum; }
            set
            {
                if (KIZString == value)
                    return;

                if (Kiz == null)
                {
                    KIZEntity kiz;
                    kiz = ViewModelLocator.Instance.GetInstance<Managers.IKIZManager>().GetKIZBySignNum(value);
                    // Only unmarked KIZes are taken; anything else leaves Kiz null.
                    if (kiz != null
                        && kiz.IsUnMarked)
                    {
                        Kiz = kiz;
                    }
                    RaisePropertyChanged(() => KIZString);
                }

                RaisePropertyChanged("KIZString");
            }
        }

        public RejectKizDocumentPosition Item
        {
            get { return _item; }
            set
            {
                if (_item == value)
                    return;
                _item = value;
                RaisePropertyChanged("Item");
                RefreshData();
            }
        }

        private void RefreshData()
        {
            Kiz = Item.Kiz;
			
			if (Item.RejectType == DB.KIZ.RejectType.Unknown)
			{
				RejectType = null;
			}
			else
			{
				RejectType = Item.RejectType;
			}
        }

        #region Properties

        private bool _isNew;

        public bool IsNew
        {
            get { return _isNew; }
            set
            {
                if (_isNew == value)
                    return;
                _isNew = value;
                RaisePropertyChanged("IsNew");
            }
        }
        [Required]
        public KIZEntity Kiz
        {
            get { return _kiz; }
            set
            {
                if (_kiz == value)
                    return;
	            var messagingService = ViewModelLocator.Instance.GetInstance<IMessageService>();
	            // A KIZ with no request number is refused with a warning and not stored, because
	            // it cannot be matched to the document's request.
	            if (value != null && string.IsNullOrEmpty(value.EmitOrderId))
	            {
		            messagingService.ShowWarning("Для КИЗ №" + value.SignNum + " не удалось определить номер заявки на его выпуск. " +
		                                         "Выполните обмен с Маркировкой и попробуйте снова (Меню \"Обмен данными\" => \"Открыть документы обмена с Маркировкой\" = \"Выполнить обмен с Маркировкой\")");
	            }
	            else
	            {
		            // Stays -1 when the value is null or its request number is not an integer. A
		            // parse failure is logged and not rethrown.
		            var emitId = -1;
		            try
		            {
			            if (value != null)
				            emitId = int.Parse(value.EmitOrderId);
		            }
		            catch (Exception e)
		            {
			            SingletonBase<KIZApp>.Instance.Log.Write(e);
		            }

		            // Example: with the document's EmitId null and a KIZ whose request number is
		            // "42", the document takes 42. A later KIZ with "57" fails the next check and
		            // is refused. Setting null skips both branches and clears the KIZ.
		            if (value != null && _docDataModel.EmitId == null)
		            {
			            _docDataModel.EmitId = emitId;
		            }
		            else if (value != null && _docDataModel.EmitId != emitId)
		            {
			            messagingService.ShowWarning($"КИЗ №{value.SignNum} имеет номер заявки {emitId}," +
			                                         $" а в документе используется заявка номер {_docDataModel.EmitId}." +
			                                         " В одном документе могут содержаться только КиЗы из одной заявки." +
			                                         " Для данного КИЗ создайте новый документ списания.");
			            // Returning here leaves the previous KIZ in place and raises no
			            // notifications.
			            return;
		            }

		            _kiz = value;
		            RaisePropertyChanged("KIZString");
		            RaisePropertyChanged("SignTID");
		            RaisePropertyChanged("EmitId");
		            RaisePropertyChanged("Kiz");
		            RaisePropertyChanged(() => SignTID);
		            RaisePropertyChanged(() => EmitId);
	            }
            }
        }

        public string SignTID
        {
            get { return Kiz?.SignTID; }
        }

        public string EmitId
        {
            get { return Kiz?.EmitOrderId; }
        }
        
        private RejectType? _rejectType;

        [Required]
        public RejectType? RejectType
        {
            get { return _rejectType; }
            set
            {
                if (_rejectType == value)
                    return;
                _rejectType = value;
                RaisePropertyChanged("RejectType");
            }
        }
        #endregion
        public void ApplyChanges()
        {
            Item.Kiz = Kiz;
            // RejectType must have a value, or .Value throws.
            Item.RejectType = RejectType.Value;
        }
    }
}
