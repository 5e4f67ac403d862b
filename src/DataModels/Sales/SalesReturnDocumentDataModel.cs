/*
 * Wraps a sales return document so a WPF view can edit it. The model copies the document's fields
 * and positions into bindable properties and writes them back on save. RefreshData loads from
 * Item, and ApplyChanges writes back, working out which positions were removed by comparing
 * Item.Positions with the position models that are not new. Save passes the document and the
 * removed positions to the sales manager, then reloads. CreateChildrenDocs goes through the
 * positions by type to build or reuse return-sign, reject, marking-session and sign-detail
 * documents. It chains them through Previous, registers them in the database and creates or sends
 * exchange documents for those still editable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.Abstract;
using Alnotor.RFID.KIZ.DB.Helpers;
using Alnotor.RFID.KIZ.DB.KIZ;
using Alnotor.RFID.KIZ.DB.Sales;
using Alnotor.RFID.KIZ.DB.Sales.GISM;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.ViewModel;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.DataModels.Sales;
using Store = Alnotor.RFID.KIZ.DB.Store;

public class SalesReturnDocumentDataModel : DataModel
{
    private SalesReturnDocument _item;
    /// <summary>
    /// Placeholder meaning "no store chosen": the Store getter returns it when _store is null,
    /// StoreList puts it first, and the setter turns it back into null, so it never reaches _store.
    /// </summary>
    private readonly Store _nullStore = new Store() { Name = "Склад" };
    private Store _store;

    public SalesReturnDocumentDataModel()
    {
        // Keeps CanChangeStore current as positions are added or removed; the Positions setter
        // moves this subscription onto any new collection.
        _positions.CollectionChanged += _positions_CollectionChanged;
    }

    private void _positions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        this.RaisePropertyChanged(() => CanChangeStore);
    }

    /// <summary>
    /// The store can only be changed while the model holds no positions.
    /// </summary>
    public bool CanChangeStore => _positions.Count == 0;

    public Store Store
    {
        get => this._store ?? _nullStore;
        set
        {
            if (ReferenceEquals(this._store, value))
                return;
            // Choosing the placeholder stores null, so ApplyChanges writes null to Item.Store
            // instead of the placeholder object.
            this._store = (ReferenceEquals(value, _nullStore)) ? null : value;
            this.RaisePropertyChanged(nameof(this.StoreName));
            this.RaisePropertyChanged(nameof(this.Store));
        }
    }

    public string StoreName => Store?.Name ?? _nullStore.Name;

    public ICollection<Store> StoreList
    {
        get
        {
            // Builds a new collection on every read: the placeholder first, then the stores from
            // the store manager.
            var retVal = new Helpers.ExtendedObservableCollection<Store>
            {
                _nullStore
            };
            retVal.AddRange(ViewModelLocator.Instance.GetInstance<IStoreManager>().StoreList);
            return retVal;
        }
    }

    private bool _isNew;

    public bool IsNew
    {
        get => this._isNew;
        set
        {
            if (this._isNew == value)
                return;

            this._isNew = value;
            this.RaisePropertyChanged(nameof(this.IsNew));
        }
    }

    private string _docNumber;

    [Required()]
    public string DocNumber
    {
        get => this._docNumber;
        set
        {
            if (string.Equals(this._docNumber, value, StringComparison.Ordinal))
                return;

            this._docNumber = value;
            this.RaisePropertyChanged(nameof(this.DocNumber));
        }
    }

    /// <summary>
    /// Starts at the current time, so the model has a creation date before a document is loaded.
    /// </summary>
    private DateTime _CreateDateTime = DateTime.Now;
    public DateTime CreateDateTime
    {
        get => this._CreateDateTime;
        set
        {
            if (DateTime.Equals(this._CreateDateTime, value))
                return;

            this._CreateDateTime = value;
            this.RaisePropertyChanged(nameof(this.CreateDateTimeString));
            this.RaisePropertyChanged(nameof(this.CreateDateTime));
        }
    }

    public string CreateDateTimeString
    {
        get => CreateDateTime.ToShortDateString();
    }

    private DateTime _returnDateTime;
    public DateTime ReturnDateTime
    {
        get => this._returnDateTime;
        set
        {
            if (DateTime.Equals(this._returnDateTime, value))
                return;

            this._returnDateTime = value;
            this.RaisePropertyChanged(nameof(this.ReturnDateTimeString));
            this.RaisePropertyChanged(nameof(this.ReturnDateTime));
        }
    }

    public string ReturnDateTimeString
    {
        get => ReturnDateTime.ToShortDateString();
    }

    private string _comment;
    public string Description
    {
        get => this._comment;
        set
        {
            if (string.Equals(this._comment, value, StringComparison.Ordinal))
                return;

            this._comment = value;
            this.RaisePropertyChanged(nameof(this.Description));
        }
    }

    public SalesReturnDocument Item
    {
        get => _item;
        set
        {
            if (ReferenceEquals(_item, value))
                return;

            // Assigning a different document reloads everything through RefreshData and drops
            // unsaved edits; the value must not be null, because RefreshData reads its Positions.
            _item = value;
            RaisePropertyChanged(nameof(Count));
            RaisePropertyChanged(nameof(IsLocked));
            RaisePropertyChanged(nameof(CanEdit));
            RaisePropertyChanged(nameof(CanDelete));
            RaisePropertyChanged(nameof(Item));

            RefreshData();
        }
    }

    public int Count
    {
        get
        {
            // Reports 0 until a document is assigned, even if position models exist.
            if (Item is not null)
                return _positions.Count;
            return 0;
        }
    }

    private ObservableCollection<SaleReturnPositionDataModel> _positions = [];
    public ObservableCollection<SaleReturnPositionDataModel> Positions
    {
        get => _positions;
        set
        {
            if (Equals(_positions, value))
                return;
            // Unsubscribes from the old collection so it stops raising CanChangeStore; the new
            // value must not be null, since it is subscribed at once.
            _positions.CollectionChanged -= _positions_CollectionChanged;
            _positions = value;
            _positions.CollectionChanged += _positions_CollectionChanged;
            RaisePropertyChanged(nameof(CanChangeStore));
            RaisePropertyChanged(nameof(Count));
            RaisePropertyChanged(nameof(this.RequiredRemarking));
            RaisePropertyChanged(nameof(CanEdit));
            RaisePropertyChanged(nameof(StatusText));
            RaisePropertyChanged(nameof(Positions));
        }
    }


    public bool IsLocked
    {
        // IsLocked, CanEdit and CanDelete read _item directly, so they need Item to be set.
        get => !_item.CanEditDocument();
    }

    public bool CanEdit
    {
        get
        {
            // Editing stays possible if the document itself is editable, if any position needs
            // remarking, or if the document's first marking session is editable.
            var sessionForDocument = _item.MarkingSessions.FirstOrDefault();
            return _item.CanEditDocument() || RequiredRemarking ||
                     sessionForDocument.CanEditDocument();
        }
    }

    public bool CanDelete
    {
        get => _item.CanEditDocument();
    }

    public bool CanSave()
    {
        // Saving is refused only when both the model and the stored document have no positions;
        // removing every position from a stored document can still be saved.
        if (Positions.Count == 0 && _item.Positions.Count == 0)
        {
            return false;
        }
        return true;
    }

    private void RefreshData()
    {
        // Rebuilds the position models from the document, each with this model as its parent, then
        // copies the scalar fields through their setters so bindings are notified.
        _positions.Clear();
        foreach (var curItem in _item.Positions)
        {
            _positions.Add(new SaleReturnPositionDataModel(this)
            {
                Item = curItem
            });

        }
        DocNumber = Item.DocNumber;
        ReturnDateTime = Item.ReturnDateTime;
        Store = Item.Store;
        Description = Item.Description;
        CreateDateTime = Item.CreateDateTime;
        this.RaisePropertyChanged(() => CanChangeStore);
        RaisePropertyChanged(nameof(Count));
        RaisePropertyChanged(nameof(CanEdit));
    }

    private IEnumerable<SalesReturnDocumentPosition> ApplyChanges()
    {
        Item.DocNumber = DocNumber;
        Item.CreateDateTime = CreateDateTime;
        Item.ReturnDateTime = ReturnDateTime;
        Item.Description = Description;
        // Writes _store rather than Store, so the placeholder never reaches the document.
        Item.Store = _store;

        // Deleted positions must be found before new ones are added. Example: Item holds A, B, C
        // and the models are A and C (old) and D (new); the result is B, then D is added, giving
        // A, C, D. Adding D first would report D as deleted too.
        var deletedPositions = GetDeletedPositions();
        if (deletedPositions is not null)
        {
            foreach (var deletedPosition in deletedPositions)
            {
                Item.Positions.Remove(deletedPosition);
            }
        }

        foreach (var curPos in Positions)
        {
            // Each position model pushes its own edits; only new ones are attached to
            // Item.Positions.
            curPos.ApplyChanges();
            if (curPos.IsNew)
                Item.Positions.Add(curPos.Item);
        }

        return deletedPositions;
    }

    public void Save()
    {
        if (!CanSave())
        {
            return;
        }
        IEnumerable<SalesReturnDocumentPosition> deletedPositions = ApplyChanges();
        var docManager = ViewModelLocator.Instance.GetInstance<ISalesManager>();
        docManager.SaveSaleReturnDocument(Item, deletedPositions);
        // After the first successful save the model is no longer new.
        if (IsNew)
            IsNew = !IsNew;
        // Reloading turns positions saved as new into ordinary ones, so a second save does not add
        // them again.
        RefreshData();
    }

    public void CreateChildrenDocs(bool sendImmediately)
    {
        // Starts from the document's existing child documents; any that are null are created
        // lazily by the helpers through ref parameters.
        var returnSigns = Item.ReturnSigns.FirstOrDefault();
        var rejectMarkedKizDocs = Item.RejectKizDocuments.FirstOrDefault();
        var signDetail = Item.SignDetails.FirstOrDefault();
        var session = Item.MarkingSessions.FirstOrDefault();


        foreach (var curPosition in Positions)
        {
            var salesReturnDocumentPosition = curPosition?.Item;
            MarkingItem markingItem = salesReturnDocumentPosition?.MarkingItem;
            switch (curPosition.Item.Type)
            {
                // Return positions only go into the return-sign document.
                case SalesReturnDocumentPositionType.WithReturn:
                    {
                        ReturnItem(ref returnSigns, salesReturnDocumentPosition);
                        break;
                    }
                case SalesReturnDocumentPositionType.WithReject:
                    {
                        // A reject position goes into both the return-sign and reject documents,
                        // and, when it has a marking item, into the marking session and the sign
                        // detail.
                        RejectItem(ref returnSigns, ref rejectMarkedKizDocs, salesReturnDocumentPosition);
                        if (markingItem != null)
                        {
                            session = session ?? markingItem.MarkingSession;
                            Item.MarkingSessions.AddIfNotContains(session);
                            signDetail = signDetail ?? CreateSignDetail();
                            signDetail.Positions.Add(curPosition.Item);
                        }
                        if (rejectMarkedKizDocs != null)
                        {
                            // Chains the children: the reject document follows the return signs,
                            // the session follows the reject document, and the sign detail follows
                            // the session; each link is set only when the earlier document exists.
                            rejectMarkedKizDocs.Previous = returnSigns;
                            if (session != null)
                            {
                                session.Previous = rejectMarkedKizDocs;
                                if (signDetail != null)
                                {
                                    signDetail.Previous = session;
                                }
                            }
                        }

                        break;
                    }
                case SalesReturnDocumentPositionType.WithoutReaction:
                    {
                        // Only records the marking item's session on the document; no return or
                        // reject entry is made.
                        if (markingItem != null)
                        {
                            session = session ?? markingItem.MarkingSession;
                            Item.MarkingSessions.AddIfNotContains(markingItem.MarkingSession);
                        }
                        break;
                    }
                default:
                    // An unknown type stops the run before any child document is registered or
                    // sent.
                    throw new NotSupportedException();
            }
        }

        var docProcess = ViewModelLocator.Instance.GetInstance<IDocumentWhichCanExchangeProcessService>();
        var documents = ViewModelLocator.Instance.GetInstance<IDatabase>();
        // sendImmediately decides whether exchange documents are created and sent, or only
        // created.
        var sendDoc = sendImmediately
            ? new Action<ICanExchangeWithGism>(x => docProcess.CreateAndSendExchangeDocument(x))
            : new Action<ICanExchangeWithGism>(x => docProcess.CreateExchangeDocument(x));

        // Each child is added to its database set if missing, and an exchange is made only while
        // it is still editable. The order matches the Previous chain: return signs, reject,
        // session, sign detail.
        if (returnSigns != null)
        {
            documents.ReturnSigns.AddIfNotContains(returnSigns);
            if (returnSigns.CanEditDocument())
            {
                sendDoc.Invoke(returnSigns);
            }
        }

        if (rejectMarkedKizDocs != null)
        {
            documents.RejectMarkedKizDocuments.AddIfNotContains(rejectMarkedKizDocs);
            if (rejectMarkedKizDocs.CanEditDocument())
            {
                sendDoc.Invoke(rejectMarkedKizDocs);
            }
        }

        // The session is not added to a database set here, only to Item.MarkingSessions above.
        if (session != null && session.CanEditDocument())
            sendDoc.Invoke(session);

        if (signDetail != null)
        {
            documents.SignDetails.AddIfNotContains(signDetail);
            if (signDetail.CanEditDocument())
            {
                sendDoc.Invoke(signDetail);
            }
        }
    }

    private void RejectItem(ref ReturnSigns returnSigns, ref RejectMarkedKizDocument rejectMarkedKizDocument, SalesReturnDocumentPosition item)
    {
        // Positions without a Kiz are skipped entirely; a Kiz already in the reject document is
        // not added again, and each entry gets the same reject type.
        if (item?.Kiz != null)
        {
            ReturnItem(ref returnSigns, item);
            rejectMarkedKizDocument = rejectMarkedKizDocument ?? CreateRejectMarkedKizDocument();

            if (!rejectMarkedKizDocument.Positions.Any(p => p.Kiz == item.Kiz))
                rejectMarkedKizDocument.Positions.Add(new RejectMarkedKizDocumentPosition
                {
                    Kiz = item.Kiz,
                    RejectType = RejectType.IncorrectCountry
                });
        }
    }

    private void ReturnItem(ref ReturnSigns returnSigns, SalesReturnDocumentPosition item)
    {
        // Positions without a Kiz are skipped, and AddIfNotContains keeps each position in the
        // return signs only once.
        if (item?.Kiz != null)
        {
            returnSigns = returnSigns ?? CreateReturnSigns();
            returnSigns.Positions.AddIfNotContains(item);
        }
    }

    private SignDetail CreateSignDetail()
    {
        return new SignDetail
        {
            Parent = Item
        };
    }

    private RejectMarkedKizDocument CreateRejectMarkedKizDocument()
    {
        // Takes the number stored on Item, while CreateReturnSigns uses the model's edited
        // DocNumber and ReturnDateTime; the two can differ before a save.
        return new RejectMarkedKizDocument
        {
            SalesReturnDocument = Item,
            DocNumber = Item.DocNumber
        };
    }

    private ReturnSigns CreateReturnSigns()
    {
        return new ReturnSigns
        {
            DocNumber = DocNumber,
            ReturnDate = ReturnDateTime,
            Parent = Item
        };
    }

    public void Delete(IDatabase database)
    {
        var salesManager = ViewModelLocator.Instance.GetInstance<ISalesManager>();
        // Deletion goes through the sales manager for the current Item.
        salesManager.DeleteSaleReturnDocument(Item);
    }

    public void RollBack()
    {
        // Discards edits by reloading from Item, whose positions change only in ApplyChanges, so
        // models added or removed in the view are restored.
        RefreshData();
    }

    public IEnumerable<SalesReturnDocumentPosition> GetDeletedPositions()
    {
        // Uses default equality. Stored positions that no longer have an old (non-new) model are
        // returned as an array, never null.
        return Item.Positions.Except(Positions.Where(x => !x.IsNew).Select(x => x.Item)).ToArray();
    }

    /// <summary>
    /// True if any position needs remarking; StatusText then shows a fixed message and is otherwise
    /// empty.
    /// </summary>
    public bool RequiredRemarking => Positions.Any(p => p.RequiredRemarking);

    public string StatusText
    {
        get
        {
            if (!RequiredRemarking)
                return String.Empty;
            return "Есть не перемаркированные позиции";
        }

    }
}
