using System;
using System.Collections.Generic;
using System.Linq;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.Stores;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.Core.Tests;

namespace Alnotor.RFID.KIZ.WPF.Managers.EntityFramework
{
	public class StoreManager : IStoreManager
	{
		private readonly IDatabase _database;
		private readonly IDatabaseManagerFactory _databaseManagerFactory;

		public StoreManager(IDatabase database, IDatabaseManagerFactory databaseManagerFactory)
		{
			_database = database;
			_databaseManagerFactory = databaseManagerFactory;
		}

		public ICollection<Store> StoreList => _database.Stores;

		/// <summary>
		/// Удаляет склад
		/// </summary>
		/// <param name="store">Удаляемый склад</param>
		public void DeleteStore(Store store)
		{
			// The list is materialized before the loop because MoveToStore changes each tag's
			// owner and saves, which would change the query being enumerated.
			foreach (var kiz in _database.KIZEntities.Where(x => x.Owner?.Store == store).ToList())
				MoveToStore(kiz, null);
			_database.Stores.Remove(store);
			_database.SaveChanges();
		}

		/// <summary>
		/// Перемещаем КИЗ на склад store
		/// </summary> 
		/// <param name="kiz">Перемещаемый КИЗ</param>
		/// <param name="store">Назначение</param>
		public void MoveToStore(KIZEntity kiz, Store store)
		{
			// A tag without an owner has no balance to carry, so only the save below runs.
			Assert.ThatAgrumentNotNull(() => kiz);
			var remain = kiz.Owner;
			// deal with movement
			if (remain != null)
			{
				// The balance is the sum of all shifts recorded for this tag, for example +1, -1,
				// +1 gives 1.
				var availableBalance = kiz.Owner.DressModel.RemainMovements.Where(n => n.KIZ == kiz).Sum(t => t.Shift);
				// remove from current store
				// сбрасываем остаток КИЗа
				var refunds = RemainMoveHelper.MoveFromMinus(kiz, availableBalance);
				_databaseManagerFactory.RemainsManager.DoMovement(refunds);
				_databaseManagerFactory.Database.RemainMovements.Add(refunds);

				var forStore = _database.Remains.FirstOrDefault(x => x.DressModel == remain.DressModel && x.Store == store);
				if (forStore == null)
				{
					forStore = new Remain(remain.DressModel, store);
					_database.Remains.Add(forStore);
				}
				// The owner must change before MoveToPlus so the incoming movement is recorded
				// against the target remain.
				kiz.Owner = forStore;
				//Добавляем остаток КИЗа в остатки целевого склада
				var addToRemains = RemainMoveHelper.MoveToPlus(kiz, availableBalance);
				_databaseManagerFactory.RemainsManager.DoMovement(addToRemains);
				_databaseManagerFactory.Database.RemainMovements.Add(addToRemains);
			}
			_database.SaveChanges();
		}

		/// <summary>
		/// Поиск перемещений по складу за определенный период
		/// </summary>
		/// <param name="startDate">Дата начала периода</param>
		/// <param name="endDate">Дата окончания периода</param>
		/// <param name="store">Склад для поиска</param>
		/// <returns></returns>
		public IEnumerable<StoreMovementDocument> GetDocuments(DateTime startDate, DateTime endDate, Store store)
		{
			// Only the date part is compared, so both end dates include the whole day; a document
			// matches if the store is its source or its destination.
			return _database.StoreMovementDocuments.Where(x => x.Date.Date >= startDate.Date 
															&& x.Date.Date <= endDate.Date 
															&& (x.SourceStore == store ||
																x.DistanceStore == store));
		}
	}
}
