/*
 * Wraps one SalePosition for editing in a sale document. Assigning Item copies the entity's values
 * into fields, the data-annotated properties edit and validate those copies, and ApplyChanges
 * writes them back. Typing a KIZ number into KIZString looks the KIZ up. It is accepted only when
 * stock movements, the positions of the parent SalesDocumentDataModel and the sales manager allow
 * it, and then its dress model price becomes Price, which also recomputes NDS. Read-only display
 * properties follow the chosen KIZ through its owner's dress model.
 */
using System;
using System.Linq;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.Sales;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.ViewModel;
using System.Waf.Applications;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;

namespace Alnotor.RFID.KIZ.WPF.DataModels.Sales
{
    public class SalePositionDataModel : DataModel
    {
        /// <summary>
        /// Entity being edited; the fields below hold working copies of its values until
        /// ApplyChanges writes them back.
        /// </summary>
        private SalePosition _item;
        private decimal _price;
        /// <summary>
        /// Owning document, used by KIZString to count how often a KIZ already appears among its
        /// new and deleted positions.
        /// </summary>
        private readonly SalesDocumentDataModel _parent;
        private bool _isNew;

        /// <summary>
        /// True for a position not yet stored in the document entity; the parent appends only such
        /// positions to its Item on save and leaves them out when working out deleted positions.
        /// </summary>
        public bool IsNew
        {
            get { return _isNew; }
            set
            {
                if (_isNew == value)
                    return;

                _isNew = value;
                RaisePropertyChanged(nameof(IsNew));
            }
        }

        private DateTime _saleDate;
        private decimal _nds;
        private string _docNumber;
        private string _docName = "";
        private SalePositionDocType _docType;
        private KIZEntity _kiz;

        public SalePositionDataModel(SalesDocumentDataModel parent)
        {
            _parent = parent;
        }

        public SalesDocumentDataModel Parent { get { return _parent; } }

        public SalePosition Item
        {
            get { return _item; }
            set
            {
                if (_item == value)
                    return;
                _item = value;
                RaisePropertyChanged(nameof(Item));
                // Reloads every working field from the new entity, so Item must not be null here,
                // and pending edits are overwritten.
                RefreshData();
            }
        }

        [Range(1, Double.MaxValue, ErrorMessage = "Цена должна быть > 0")]
        [Required(ErrorMessage = "Необходимо указать цену")]
        public decimal Price
        {
            get { return _price; }
            set
            {
                if (_price == value)
                    return;
                _price = value;
                
                RaisePropertyChanged(nameof(Price));
                // Every price change recomputes NDS through the sales manager, so an NDS set
                // earlier is replaced; RefreshData writes _price directly so the stored NDS is
                // kept when loading.
                NDS = ViewModelLocator.Instance.GetInstance<ISalesManager>().GetNDS(_price);
                RaisePropertyChanged(() => Price);
            }
        }

        [Required(ErrorMessage = "Необходимо указать дату продажи")]
        public DateTime SaleDate
        {
            get { return _saleDate; }
            set
            {
                if (_saleDate == value)
                    return;

                _saleDate = value;
                RaisePropertyChanged(nameof(SaleDate));
            }
        }

        public decimal NDS
        {
            get { return _nds; }
            set
            {
                if (_nds == value)
                    return;

                _nds = value;
                RaisePropertyChanged(nameof(NDS));
            }
        }

        [Required(ErrorMessage = "Необходимо указать номер документа продажи", AllowEmptyStrings = false)]
        public string DocNumber
        {
            get { return _docNumber; }
            set
            {
                if (_docNumber == value)
                    return;

                _docNumber = value;
                RaisePropertyChanged(nameof(DocNumber));
            }
        }

        public string DocName
        {
            get { return _docName; }
            set
            {
                if (_docName == value)
                    return;

                _docName = value;
                RaisePropertyChanged(nameof(DocName));
            }
        }

        public SalePositionDocType DocType
        {
            get { return _docType; }
            set
            {
                if (_docType == value)
                    return;

                _docType = value;
                RaisePropertyChanged(nameof(DocType));
            }
        }

        public KIZEntity KIZ
        {
            get { return _kiz; }
            set
            {
                if (_kiz == value)
                    return;

                // The KIZ setter itself does no checking; it only notifies every display property
                // derived from the KIZ.
                _kiz = value;
                RaisePropertyChanged(nameof(KIZString));
                RaisePropertyChanged(nameof(PriceKiz));
                RaisePropertyChanged(nameof(DiscountPriceKiz));
                RaisePropertyChanged(nameof(ModelName));
                RaisePropertyChanged(nameof(Color));
                RaisePropertyChanged(nameof(LabelName));
                RaisePropertyChanged(nameof(FullName));
                RaisePropertyChanged(nameof(Size));
                RaisePropertyChanged(nameof(Painted));
                RaisePropertyChanged(nameof(GTIN));
                RaisePropertyChanged(nameof(KIZ));
            }
        }

        [Required(ErrorMessage = "Необходимо указать КИЗ")]
        public string KIZString
        {
            get { return KIZ?.SignNum; }
            set
            {
                if (KIZString == value)
                    return;
                //Ограничения для отмеченных в ГИСМ кизов
                if (KIZ == null)
                {
                    // Lookup runs only while no KIZ is chosen; once one is set, any other number
                    // entered leaves KIZ as it is, and an unknown number leaves it null.
                    var kiz = ViewModelLocator.Instance.GetInstance<IKIZManager>().GetKIZBySignNum(value);
                    if (kiz != null)
                    {
                        var remain = ViewModelLocator.Instance.GetInstance<IRemainsManager>().GetRemainByKiz(kiz);
                        // With a remains record, countSold is the sum of Shift over this KIZ's
                        // movements in its dress model, and countInDoc is the number of new
                        // positions in the parent already holding it; this position's own KIZ is
                        // still null, so it is not counted.
                        if (remain != null)
                        {
                            ////Кол-во проданного этой кизки
                            var countSold = remain.DressModel.RemainMovements
                                   .Where(x => x.KIZ == kiz)
                                   .Sum(x => x.Shift);

                            //Кол-во кизки в данном документе
                            var countInDoc = _parent.Positions.Count(x => x.IsNew && x.KIZ == kiz);

                            //Если отмечен
                            if (remain.MarkedCount > 0 && countInDoc < countSold)
                            {
                                // Example: countSold 1, countInDoc 0 and MarkedCount above zero
                                // accept the KIZ; with countInDoc 1 this branch fails.
                                KIZ = kiz;
                            }//Если удален
                            else if (_parent != null && countSold + _parent.GetDeletedPositions().Count(x => x.Kiz == kiz) > countInDoc)
                            {
                                // Positions deleted from the document raise the limit: countSold
                                // 1, one deleted position with this KIZ and countInDoc 1 give 2 >
                                // 1, so it is accepted; with no deleted position 1 > 1 fails.
                                KIZ = kiz;
                            }
                        }
                        else// Киз не отмечена в ГИСМ
                        {
                            // Without a remains record, the KIZ is accepted only if IsMarkedInGISM
                            // is true, no new position in the document holds it, and it is not
                            // among the sold KIZes the sales manager reports as marked in GISM.
                            if (kiz.IsMarkedInGISM.GetValueOrDefault()//если проблемный
                                //отсутствует в документе в новой
                               && _parent.Positions.Count(x => x.IsNew && x.KIZ == kiz) == 0
                                //отсутствует в документе на сервере
                               && !ViewModelLocator.Instance.GetInstance<ISalesManager>().GetSoldKisesMarkedInGISM().Any(x => x == kiz))
                            {
                                KIZ = kiz;
                            }
                        }
                        //Обновление цены
                        if (KIZ != null)
                            Price = KIZ.Owner?.DressModel?.Price ?? 0;

                        // Reached after an accepted KIZ has set Price to its dress model price, or
                        // to 0 when that chain is missing, so NDS has followed as well.
                        RaisePropertyChanged(() => KIZString);
                    }
                }
                // Raised whether or not the number was accepted, so bound views re-read the
                // getter, which yields the accepted KIZ's number or null.
                RaisePropertyChanged(nameof(KIZString));
            }
        }

        /// <summary>
        /// Display values follow KIZ through Owner and DressModel; any missing link yields null, or
        /// 0 for the two prices.
        /// </summary>
        public decimal PriceKiz { get { return KIZ?.Owner?.DressModel?.Price ?? 0; } }
        public decimal DiscountPriceKiz { get { return KIZ?.Owner?.DressModel?.DiscountPrice ?? 0; } }
        public string ModelName { get { return KIZ?.Owner?.DressModel?.ModelName; } }
        public string Color { get { return KIZ?.Owner?.DressModel?.Color?.Name; } }
        public string LabelName { get { return KIZ?.Owner?.DressModel?.LabelName?.Name; } }
        public string FullName { get { return KIZ?.MarkedModelName; } }
        public string Size { get { return KIZ?.Owner?.DressModel?.Size?.Name; } }
        public bool? Painted { get { return KIZ?.Owner?.DressModel?.Painted; } }
        public string GTIN { get { return KIZ?.Owner?.DressModel?.GTIN; } }

        private void RefreshData()
        {
            _price = Item.Price;
            SaleDate = Item.SaleDate;
            NDS = Item.Nds;
            DocNumber = Item.DocNumber;
            DocName = Item.DocName;
            DocType = Item.DocType;
            // KIZ is assigned through its property, not KIZString, so a stored KIZ is taken
            // without the stock checks.
            KIZ = Item.Kiz;
        }

        /// <summary>
        /// Copies every working value back to Item without saving; the parent calls this for each
        /// position inside its own ApplyChanges, before handing Item to the sales manager.
        /// </summary>
        public void ApplyChanges()
        {
            Item.Price = Price;
            Item.SaleDate = SaleDate;
            Item.Nds = NDS;
            Item.DocNumber = DocNumber;
            Item.DocName = DocName;
            Item.DocType = DocType;
            Item.Kiz = KIZ;
        }
    }
}
