/*
 * Keeps per-model, per-store stock counts. AddToRemains finds or creates the Remain for a model
 * and store, builds a movement through RemainMoveHelper, applies it with DoMovement and records
 * it. DoMovement adds the shift to the unmarked count when no KIZ is attached and to the marked
 * count otherwise. The reject and cancel methods route write-offs and their reversal through
 * AddToRemains with -1 and +1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.Core.Tests;
using Alnotor.RFID.KIZ.WPF.Helpers;

namespace Alnotor.RFID.KIZ.WPF.Managers.EntityFramework
{
	public class RemainsManager: IRemainsManager
	{
		private readonly IDatabase _database;
		private readonly KIZManager _kizManager;
		public RemainsManager(IDatabase database, KIZManager kizManager)
		{
			this._database = database;
			this._kizManager = kizManager;
		}

		public void AddToRemains(DressModel model, int count, Store store, KIZEntity kiz = null, bool saveAfter = true, string description = "")
		{
			Assert.ThatAgrumentNotNull(() => model);
			// Matches by reference, so the model and store must be the same instances the database
			// holds. A zero count still creates and saves a missing Remain, but on an existing one
			// it returns before any save.
			var remain = _database.Remains.FirstOrDefault(x => ReferenceEquals(x.DressModel, model) && ReferenceEquals(x.Store, store));
			if (remain == null)
			{
				remain = new Remain(model, store);
				_database.Remains.Add(remain);
			}
			else if (count == 0)
				return;
			if (count != 0)
			{
				// Without a description, a positive count gets the incoming title and a negative
				// one the outgoing title; e.g. -1 is titled as outgoing.
				string title = count >= 0 ? "Приход" : "Уход";
				var rm = RemainMoveHelper.AddToRemain(model, remain, count, kiz, store, string.IsNullOrEmpty(description) ? title : description);
				DoMovement(rm);
				_database.RemainMovements.Add(rm);
			}
			if (saveAfter)
				_database.SaveChanges();
		}

		public void DoMovement(RemainMovement movement)
		{
			// If a shift would take a count below zero, the count is set to 0 and an exception is
			// thrown. AddToRemains then never records the movement, but the Remain keeps the
			// changed count.
			if (movement.KIZ == null)
			{
				movement.Remain.UnmarkedCount += movement.Shift;
				if (movement.Remain.UnmarkedCount < 0)
				{
					movement.Remain.UnmarkedCount = 0;
					throw new Exception("Отрицательный остаток невозможен!");
				}
			}
			else
			{
				// A KIZ with no owner yet is bound to this remain, so later lookups by KIZ return
				// it.
				if (movement.KIZ.Owner == null)
					movement.KIZ.Owner = movement.Remain;
				movement.Remain.MarkedCount += movement.Shift;
				if (movement.Remain.MarkedCount < 0)
				{
					movement.Remain.MarkedCount = 0;
					throw new Exception("Отрицательный остаток невозможен!");
				}
			}
		}

		public Remain GetRemainByKiz(KIZEntity kiz)
		{
			return kiz?.Owner;
		}

		public Remain GetRemainByKizSignum(string sigNum)
		{
			var kiz = _kizManager.GetKIZBySignNum(sigNum);
			return kiz?.Owner;
		}

		public void RejectRemainMovement(KIZEntity kiz)
		{
			var existedKiz = kiz;
			if (existedKiz?.Owner?.DressModel != null)
			{
				AddToRemains(existedKiz.Owner.DressModel, -1, existedKiz.Owner.Store, existedKiz, description: "Списание");
			}
		}

		public void CancelRejectRemainMovement(List<KIZEntity> positionList)
		{
			foreach (var kiz in positionList)
			{
				var existedKiz = kiz;
				if (existedKiz?.Owner?.DressModel != null)
				{
					AddToRemains(existedKiz.Owner.DressModel, 1, existedKiz.Owner.Store, existedKiz, description: "Отмена списания");
				}
			}
		}
	}
}
