/*
 * Manages sale and sale-return documents and keeps stock in step with them through the remains
 * manager. Saving a sale takes one unit out for each new position (Id 0), and removing a sale
 * position puts it back. Saving a return puts a unit back for each new position of type Sale.
 * Queries filter by store reference and by calendar date. Mutating methods end with SaveChanges,
 * and AddToRemains also saves after each unit by default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alnotor.Core;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.Sales;
using Alnotor.RFID.KIZ.WPF.Services;

namespace Alnotor.RFID.KIZ.WPF.Managers.EntityFramework
{
	public class SalesManager: ISalesManager
	{
		private readonly IDatabase _database;
		private readonly IRemainsManager _remainManager;
	    public SalesManager(IDatabase database, IRemainsManager remainManager)
		{
			this._database = database;
			this._remainManager = remainManager;
		}
		public SalePositionDocType DefaultSalePositionDocType
		{
			get
			{
				// Takes the first type in whatever order the set yields; null when none exist.
				return _database.SalePositionDocType.FirstOrDefault();
			}
		}

		public IEnumerable<SalesReturnDocument> GetSaleReturnDocuments(Store store)
		{
			return _database.SaleReturnDocuments.Where(x => ReferenceEquals(x.Store, store));
		}

		public IEnumerable<SalePositionDocType> SalePositionDocTypes
		{
			get
			{
				return _database.SalePositionDocType;
			}
		}

		public void DeleteSaleDocument(SaleDocument doc)
		{
			// ToArray snapshots the positions first; each one goes through RemovePositioon so its
			// unit returns to stock before the document is removed.
			foreach (var item in doc.Positions.ToArray())
			{
				RemovePositioon(item);
			}
			_database.SaleDocuments.Remove(doc);
			_database.SaveChanges();
		}

		public int GenerateNewDocNum()
		{
			// The next number is the highest Id plus one, e.g. Ids 1, 2 and 7 give 8; an empty set
			// gives 1.
			if (_database.SaleDocuments.Count != 0)
			{
				return _database.SaleDocuments.Max(x => x.Id) + 1;
			}
			return 1;
		}
		public int GenerateNewReturnDocNum()
		{
			// Same rule for return documents, based on their own Ids.
			if(_database.SaleReturnDocuments.Count!=0)
			{
				return _database.SaleReturnDocuments.Max(x=>x.Id) + 1;
			}
			return 1;
		}

		public IEnumerable<IEnumerable<SalePosition>> GetGroupedByDressModelPositions(DateTime startDate, DateTime endDate, Store store)
		{
			// Dates are compared by Date only, so both bounds are inclusive whole days, e.g. a
			// sale at 23:59 on the end date is included.
			var f = _database.SalePositions.Where(x => ReferenceEquals(x.SaleDocument.Store, store) &&
			                                           x.SaleDate.Date >= startDate.Date &&
			                                           x.SaleDate.Date <= endDate.Date);
			// Positions whose KIZ, owner or model is missing all fall into one group with a null
			// key.
			return f.GroupBy(x => x.Kiz?.Owner?.DressModel?.ID);
		}

		public IEnumerable<IEnumerable<SalePosition>> GetGroupedByDressModelPositions(DateTime startDate, DateTime endDate)
		{
			var f = _database.SalePositions.Where(x => x.SaleDate.Date >= startDate.Date && x.SaleDate.Date <= endDate.Date);
			return f.GroupBy(x => x.Kiz?.Owner?.DressModel?.ID);
		}

		public decimal GetNDS(decimal price)
		{
			// Tax part of a price at the configured percentage, rounded to 2 places; e.g. price
			// 118 at rate 18 gives 21.24. Midpoints round to even.
			return Math.Round(price * KIZSettings.Instance.NDS / 100, 2);
		}

		public IEnumerable<SaleDocument> GetSaleDocuments(Store store)
		{
			return _database.SaleDocuments.Where(x => ReferenceEquals(x.Store, store));
		}

		public IEnumerable<SaleDocument> GetSaleDocuments()
		{
			return _database.SaleDocuments;
		}

		public IEnumerable<SalesReturnDocument> GetSaleReturnDocuments()
		{
			return _database.SaleReturnDocuments;
		}

		public IEnumerable<SalePosition> GetTodayPositions(DateTime startDate, Store store)
		{
			// Matches positions sold on the same calendar day as startDate, at any time of day.
			var positions = _database.SalePositions.Where(x => ReferenceEquals(x.SaleDocument.Store, store) &&
			                                                   x.SaleDate.Date == startDate.Date);
			return positions;
		}

		public IEnumerable<SalePosition> GetTodayPositions(DateTime startDate)
		{
			var positions = _database.SalePositions.Where(x => x.SaleDate.Date == startDate.Date);
			return positions;
		}

		public void RemovePositioon(SalePosition deleted)
		{
			// The KIZ is read before the position is removed. If it leads to a model, one unit
			// goes back to its owner's store as a sale cancellation.
			var kiz = deleted.Kiz;
			_database.SalePositions.Remove(deleted);
			if (kiz?.Owner?.DressModel != null)
			{
				_remainManager.AddToRemains(kiz.Owner.DressModel, 1, kiz.Owner.Store, kiz, description: "Отмена продажи");
			}
			_database.SaveChanges();
		}

		public void SaveSaleDocument(SaleDocument doc, IEnumerable<SalePosition> deletedPositions)
		{
			// New positions are collected before the deleted ones are processed, because
			// RemovePositioon saves along the way.
			var newItems = doc.Positions.Where(x => x.Id == 0).ToList();
			if (!_database.SaleDocuments.Contains(doc))
			{
				_database.SaleDocuments.Add(doc);
			}
			if (deletedPositions != null)
			{
				foreach (var item in deletedPositions)
				{
					RemovePositioon(item);
				}
			}
			foreach (var item in newItems)
			{
				var kiz = item.Kiz;
				// Each new position whose KIZ traces to a model takes one unit out of its owner's
				// store; DoMovement throws if that would go below zero.
				if (kiz?.Owner?.DressModel != null)
				{
					_remainManager.AddToRemains(kiz.Owner.DressModel, -1, kiz.Owner.Store, kiz, description: "Продажа");
				}
			}
			_database.SaveChanges();
		}

		public IEnumerable<KIZEntity> GetSoldKisesMarkedInGISM()
		{
			return
				_database.SalePositions.Where(x=>x.Kiz != null && x.Kiz.IsMarkedInGISM== true).Select(x => x.Kiz)
					.Distinct();
		}

		/// <summary>
		/// New positions add one unit back to stock only when of type Sale; deleted ones of that
		/// type take it back out.
		/// </summary>
		public void SaveSaleReturnDocument(SalesReturnDocument item, IEnumerable<SalesReturnDocumentPosition> deleted)
		{
			// Collected before deletions, which save through AddToRemains.
			var newItems = item.Positions.Where(x => x.Id == 0).ToList();
			if (!_database.SaleReturnDocuments.Contains(item))
			{
				_database.SaleReturnDocuments.Add(item);
			}
			if (deleted != null)
			{
				foreach (var items in deleted)
					{
						var kiz = items.Kiz;
						// Detached from both the document's list and the position set before stock
						// is adjusted.
						item.Positions.Remove(items);
						_database.SalesReturnDocumentPositions.Remove(items);
						if (items.Type == SalesReturnDocumentPositionType.Sale && kiz?.Owner?.DressModel != null)
						{
							_remainManager.AddToRemains(kiz.Owner.DressModel, -1, kiz.Owner.Store, kiz, description: "Отмена возврата");
						}
					}
			}
			foreach (var posItem in newItems)
			{
				if(posItem.Type==SalesReturnDocumentPositionType.Sale)
				{
					var kiz = posItem.Kiz;
					if (kiz?.Owner?.DressModel != null)
					{
						_remainManager.AddToRemains(kiz.Owner.DressModel, 1, kiz.Owner.Store, kiz, description: "Возврат");
					}
				}
			}
			_database.SaveChanges();
		}

		public void DeleteSaleReturnDocument(SalesReturnDocument item)
		{
			// Only positions of type Sale added a unit to stock; deletion takes it out again.
			foreach (var positionItem in item.Positions.ToArray())
			{
				var kiz = positionItem.Kiz;
				item.Positions.Remove(positionItem);
				_database.SalesReturnDocumentPositions.Remove(positionItem);
				if (positionItem.Type == SalesReturnDocumentPositionType.Sale && kiz?.Owner?.DressModel != null)
				{
					_remainManager.AddToRemains(kiz.Owner.DressModel, -1, kiz.Owner.Store, kiz, description: "Отмена возврата");
				}
			}
			// Removed only after all its positions are detached and their stock reversed.
			_database.SaleReturnDocuments.Remove(item);
			_database.SaveChanges();
		}
	}
}
