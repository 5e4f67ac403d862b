/*
 * Wraps one incoming move position for display and confirmation. IsConfirmed is the acceptance
 * flag that IncomingMoveDocumentDataModel presets and later reads in Save. The other properties
 * project the position's price, KIZ and dress model, and assigning Item raises a notification for
 * each of them so bindings refresh at once.
 */
using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.DataModels.Moves
{
    public class IncomingMoveDocumentPositionDataModel : DataModel
    {
        private bool _isConfirmed = false;
        private DB.MoveCommits.IncomingMovePosition _item;

        public IncomingMoveDocumentPositionDataModel(IncomingMoveDocumentDataModel parent)
        {
            this.Parent = parent;
        }

        public bool IsConfirmed
        {
            get { return _isConfirmed; }
            set
            {
                if (_isConfirmed == value)
                    return;

                _isConfirmed = value;
                RaisePropertyChanged("IsConfirmed");
            }
        }


        /// <summary>
        /// Set once in the constructor and never changed.
        /// </summary>
        public IncomingMoveDocumentDataModel Parent { get; }

        public DB.MoveCommits.IncomingMovePosition Item
        {
            get { return _item; }
            set
            {
                if (_item == value)
                    return;

                _item = value;
                RaisePropertyChanged("Price");
                RaisePropertyChanged("KIZ");
                RaisePropertyChanged("KIZString");
                RaisePropertyChanged("TIDString");
                RaisePropertyChanged("DressModel");
                RaisePropertyChanged("ModelName");
                RaisePropertyChanged("Color");
                RaisePropertyChanged("LabelName");
                RaisePropertyChanged("FullName");
                RaisePropertyChanged("Size");
                RaisePropertyChanged("Painted");
                RaisePropertyChanged("GTIN");
                RaisePropertyChanged("Item");
            }
        }
        /// <summary>
        /// Price, KIZ and DressModel dereference Item directly, so read them only after Item is
        /// assigned. The remaining getters handle a missing KIZ or dress model through null
        /// propagation.
        /// </summary>
        public decimal Price
        {
            get { return Item.Price; }
        }
        public DB.MoveCommits.IncomingMovePosition.KizInfo KIZ
        {
            get { return Item.Kiz; }
        }
        public DB.DressModel DressModel
        {
            get { return Item.DressModel; }
        }
        public string KIZString
        {
            get { return KIZ?.SignNum; }
        }
        public string TIDString
        {
            get { return KIZ?.SignTID; }
        }
        public string ModelName
        {
            get { return DressModel?.ModelName; }
        }
        public string Color
        {
            get { return DressModel?.Color?.Name; }
        }
        public string LabelName
        {
            get { return DressModel?.LabelName?.Name; }
        }
        public string FullName
        {
            // Unlike the other dress model fields, FullName falls back to a fixed Russian message
            // instead of null when there is no dress model or full name.
            get { return DressModel?.FullName ?? "Нет информации о продукции"; }
        }
        public string Size
        {
            get { return DressModel?.Size?.Name; }
        }
        public bool? Painted
        {
            // Nullable because a missing DressModel yields null rather than false.
            get { return DressModel?.Painted; }
        }
        public string GTIN
        {
            get { return DressModel?.GTIN; }
        }
    }
}
