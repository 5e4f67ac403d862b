/*
 * Edits one position of a document that rejects marked KIZes. The Item setter copies the stored
 * KIZ and reject reason into editable properties, the user changes them through KIZString and
 * RejectType, and ApplyChanges writes them back. Validation comes from the Required attributes
 * plus GetError, which reports a missing reject reason.
 */
using Alnotor.Core;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.KIZ;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.Properties;
using Alnotor.RFID.KIZ.WPF.ViewModel;
using System.Waf.Applications;
using System.Linq.Expressions;
using System.Waf.Applications.Services;
using System.ComponentModel.DataAnnotations;

namespace Alnotor.RFID.KIZ.WPF.DataModels.KIZ
{
    public class MarkingRejectPositionDataModel : DataModel
    {
        private RejectMarkedKizDocumentPosition _item;

        public MarkingRejectPositionDataModel(MarkingRejectDataModel MarkingRejectDataModel)
        {
            RejectType = null;
        }

        public string KIZString
        {
            get { return Kiz?.SignNum; }
            set
            {
                // A lookup by sign number happens only while no KIZ is chosen. Once one is set, a
                // typed value is dropped and the change notification makes the bound field show
                // the current KIZ again.
                if (KIZString == value)
                    return;
                if (Kiz == null)
                {
                    KIZEntity kiz;
                    kiz = ViewModelLocator.Instance.GetInstance<IKIZManager>().GetKIZBySignNum(value);
                    // Only marked KIZes are accepted. An unknown or unmarked sign number leaves
                    // Kiz null, so the Required check on Kiz keeps the position invalid.
                    if (kiz != null
                        && kiz.IsMarked)
                    {
                        Kiz = kiz;
                    }
                    RaisePropertyChanged(() => KIZString);
                }

                RaisePropertyChanged("KIZString");
            }
        }

        public RejectMarkedKizDocumentPosition Item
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
            // Item is non-null here because RefreshData runs only from the Item setter, right
            // after the assignment.
            Kiz = Item.Kiz;

            // Unknown is shown as no selection, so a stored Unknown reason counts as missing and
            // GetError asks the user to choose one.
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
        private KIZEntity _kiz;

        [Required]
        public KIZEntity Kiz
        {
            get { return _kiz; }
            set
            {
                if (_kiz == value)
                    return;
                _kiz = value;
                // Notifies the derived read-only properties, which all read through Kiz and have
                // no fields of their own.
                RaisePropertyChanged("KIZString");
                RaisePropertyChanged("ModelName");
                RaisePropertyChanged("FullName");
                RaisePropertyChanged("GTIN");
                RaisePropertyChanged("Kiz");
                RaisePropertyChanged(() => GTIN);
                RaisePropertyChanged(() => FullName);
                RaisePropertyChanged(() => ModelName);
            }
        }

        public string ModelName
        {
            get { return Kiz?.Owner?.DressModel?.ModelName; }
        }

        public string FullName
        {
            get { return Kiz?.Owner?.DressModel?.FullName; }
        }

        public string GTIN
        {
            get { return Kiz?.Owner?.DressModel?.GTIN; }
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
        protected override string GetError(string memberName)
        {
            if (memberName == nameof(RejectType))
            {
                if (!RejectType.HasValue)
                    return "Требуется поле \"Причина списания\"";
            }
            return base.GetError(memberName);
        }

        /// <summary>
        /// Precondition: RejectType must have a value, because .Value throws
        /// InvalidOperationException otherwise, so call this only after validation passes.
        /// </summary>
        public void ApplyChanges()
        {
            Item.Kiz = Kiz;
            Item.RejectType = RejectType.Value;
        }
    }
}
