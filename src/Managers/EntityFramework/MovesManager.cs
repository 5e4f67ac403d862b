/*
 * Keeps warehouse remains in step with outgoing move documents: saving a document books one unit
 * out of remains for each new position, and removing a position books that unit back.
 * DeleteDocument and SaveDocument both send removals through RemovePosition, so each removal
 * writes a remain correction and saves at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.Moves;
using Alnotor.RFID.KIZ.DB.MoveCommits;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.Core.Tests;

namespace Alnotor.RFID.KIZ.WPF.Managers.EntityFramework
{
	public class MovesManager : IMovesManager
	{
		private readonly IDatabase _database;
		private readonly IDatabaseManagerFactory _databaseManagerFactory;
		private readonly IRemainsManager _remainManager;

		public MovesManager(IDatabase database, IDatabaseManagerFactory databaseManagerFactory, IRemainsManager remainManager)
		{
			_remainManager = remainManager;
			_database = database;
			_databaseManagerFactory = databaseManagerFactory;
		}

		public ICollection<IncomingMoveDocument> IncomingMovesList { get { return _database.IncomingMoveDocuments; } }
		public ICollection<MoveDocument> MovesList { get { return _database.MoveDocuments; } }

		/// <summary>
		/// Удаление документа перемещения
		/// </summary>
		/// <param name="document"></param>
		public void DeleteDocument(MoveDocument document)
		{
			// ToArray takes a snapshot because RemovePosition removes each position from
			// document.Positions while this loop runs.
			foreach (var item in document.Positions.ToArray())
				RemovePosition(item);
			_databaseManagerFactory.Database.MoveDocuments.Remove(document);
			_databaseManagerFactory.Database.SaveChanges();
		}

		/// <summary>
		/// Удаление строки перемещения
		/// </summary>
		/// <param name="pos"></param>
		public void RemovePosition(MovePosition pos)
		{
			var doc = pos.MoveDocument;
			var kiz = pos.Kiz;
			// A position whose KIZ, owner or model is missing gets no remain correction but is
			// still removed.
			if (kiz?.Owner?.DressModel != null)
			{
				_remainManager.AddToRemains(kiz.Owner.DressModel, 1, kiz.Owner.Store, kiz, true, "Отмена отгрузки");
			}
			_database.MovePositions.Remove(pos);

			doc.Positions.Remove(pos);
			_database.SaveChanges();
		}

		public void SaveDocument(MoveDocument doc, IEnumerable<MovePosition> deletedPositions)
		{
			if (!_database.MoveDocuments.Contains(doc))
				_database.MoveDocuments.Add(doc);
			if (doc.Receiver != null && !_database.Organizations.Contains(doc.Receiver))
				_database.Organizations.Add(doc.Receiver);
			// Every save marks the receiver as favorite, whether or not it was already stored.
			if (doc.Receiver != null)
				doc.Receiver.Favorite = true;
			// remove deleted positions and add return to remains
			if (deletedPositions != null)
				foreach (var p in deletedPositions)
					RemovePosition(p);
			// Id 0 marks positions not yet saved. Each one books -1 against remains, so three new
			// positions lower the owner's store remain by three, while positions saved earlier are
			// not booked again.
			foreach (var pos in doc.Positions.Where(pos => pos.Id == 0).ToArray())
			{
				if (pos.Kiz?.Owner?.DressModel != null)
				{
					_remainManager.AddToRemains(pos.Kiz.Owner.DressModel, -1, pos.Kiz.Owner.Store, pos.Kiz, true, "Отгрузка");
				}
			}

			_database.SaveChanges();
		}
	}
}
