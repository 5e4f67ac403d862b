/*
 * Pulls unreceived documents from the marking service's incoming queue, stores their bodies as XML
 * files and applies them to the local database. The constructor starts a pool thread that sleeps
 * on a reset event until ProcessQueue wakes it. ProcessQueueSync runs the same work on the
 * caller's thread, and a lock keeps the two from overlapping. Each run lists queue items and
 * fetches missing bodies in rounds, then passes every unapplied item to a handler chosen by its
 * action id. Items whose handler fails or whose id is unknown stay pending for later runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Alnotor.Core;
using Alnotor.Core.Helpers;
using Alnotor.RFID.GS1;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.IncomingDocs;
using Alnotor.RFID.KIZ.DB.Moves;
using Alnotor.RFID.KIZ.DB.MoveCommits;
using Alnotor.RFID.KIZ.IO;
using Alnotor.RFID.KIZ.IO.Markirovka;
using Alnotor.RFID.KIZ.WPF.ViewModel;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.IO.Helpers;

namespace Alnotor.RFID.KIZ.WPF.Services
{
	public class MarkingQueueService : IMarkingQueueService
	{
		private readonly IMarkingInteractionService _markingInteractionService;
		private readonly IWaitingService _waitingService;
		private readonly IDatabase _database;
		private readonly IRemainsManager _remainsManager;

		/// <summary>
		/// ProcessQueue signals this event and the worker resets it after each run; as a
		/// manual-reset event it stays signalled until then.
		/// </summary>
		readonly ManualResetEvent _threadEvent = new ManualResetEvent(false);
		readonly Object _threadLockObject = new Object();

		/// <summary>
		/// While this is set, ProcessQueue does not wake the worker; it is read outside the lock.
		/// </summary>
		bool _inProcess = false;

		public MarkingQueueService(IMarkingInteractionService markingInteractionService, IDatabase database, IWaitingService waitingService, IRemainsManager remainsManager)
		{
			this._markingInteractionService = markingInteractionService;
			this._waitingService = waitingService;
			this._database = database;
			this._remainsManager = remainsManager;
			// The loop never exits, so one pool thread stays occupied for the life of the process.
			ThreadPool.QueueUserWorkItem(this.ProcessQueueThreadLoop);
		}

		private void ProcessQueueThreadLoop(object state)
		{
			while (true)
			{
				this._threadEvent.WaitOne();
				try
				{
					// Background runs report no progress, and any exception is dropped so the loop
					// survives; fetch failures are still logged inside ProcessQueueAction.
					this.ProcessQueueSync(i => { });
				}
				catch
				{
					//do not crash thread
				}
				finally
				{
					// Resetting after the run discards a Set that arrived as the run was
					// finishing.
					this._threadEvent.Reset();
				}
			}
		}

		public void ProcessQueueSync(bool showWaiting)
		{
			if (showWaiting)
			{
				this._waitingService.Run("Обработка входящей очереди", "Обработка входящей очереди документов", s => this.ProcessQueueSync(s.SetPercent), true);
			}
			else
			{
				this.ProcessQueueSync(i => { });
			}
		}

		private void ProcessQueueSync(Action<double> setPercent)
		{
			// Serialises foreground and background runs; a second caller blocks until the current
			// run ends.
			lock (this._threadLockObject)
			{
				this._inProcess = true;
				try
				{
					this.ProcessQueueAction(setPercent);
				}
				finally
				{
					this._inProcess = false;
				}
			}
		}

		public void ProcessQueue()
		{
			if (!this._inProcess)
			{
				this._threadEvent.Set();
			}
		}

		private void ProcessQueueAction(Action<double> setPercent)
		{
			string senderGln = ConfigBase<KIZSettings>.Instance.GLNForMarking;
			string certificate = ConfigBase<KIZSettings>.Instance.MarkingCertificateThumbprint;


			// The template is loaded from the calling assembly's resources, and its sender
			// placeholder is replaced once because the same request is resent every round.
			string requestTemplate = ResourcesHelper.GetAsString(System.Reflection.Assembly.GetCallingAssembly(),
				"Alnotor.RFID.KIZ.WPF.Xml.RequestUnreceived.xml");
            requestTemplate = requestTemplate.Replace("##sender_gln##", senderGln);

			try
			{
				// itemCount is always overwritten in the first round. queryNotFullCount counts
				// rounds that listed items yet loaded no bodies.
				int itemCount = -1;
				int queryNotFullCount = 0;
				do
				{
					// certificate is passed by ref, so whatever the interaction service leaves in
					// it is reused by later rounds.
					var xml = XDocument.Parse(this._markingInteractionService.CommunicateMessageRX(requestTemplate, ref certificate));
					xml.Save(Path.Combine(SingletonBase<KIZApp>.Instance.GISMQueryFolder, $"Query_{Guid.NewGuid()}.xml"));
					// The explicit XElement-to-int conversion throws when unreceived_count is
					// absent, ending the run through the general catch below.
					int quryCount = (int) xml.Element("response")?.Element("item_list")?.Element("unreceived_count");
					var citems = xml.Element("response")?.Element("item_list")?.Element("list")?.Elements("items");
					if (citems != null)
					{
						itemCount = citems.Count();
						foreach (var c in citems)
						{
							int actionId = (int) c.Element("action_id");
							long outputId = (long) c.Element("output_id");
							DateTime processDate = DateTime.Parse(c.Element("process_date").Value);
							// A known OutputId has its body marked stale so GetAllBodies fetches
							// it again; an unknown one becomes a new queue item.
							var item = this._database.QueueDocItems.FirstOrDefault(x => x.OutputId == outputId);
							if (item != null)
							{
								item.BodyLoaded = false;
							}
							else
							{
								var newItem = new QueueDocItem(actionId, outputId, processDate);
								this._database.QueueDocItems.Add(newItem);
							}
							this._database.SaveChanges();
						}
					}
					else itemCount = 0; // are not new queue items
					int getBodyCount = this.GetAllBodies();
					if (getBodyCount > 0)
						setPercent?.Invoke((double) getBodyCount/quryCount);
					if (itemCount > 0 && getBodyCount == 0)
						queryNotFullCount++;
				} while (queryNotFullCount < 3 && itemCount > 0);
				this._database.SaveChanges();
			}
			catch (CriptoPROCSPWrapperException e)
			{
				// Each failure is logged with its own message and rethrown, so ProcessQueueDocs is
				// skipped when fetching fails.
				SingletonBase<KIZApp>.Instance.Log.Write("Обработка документов очереди прервана - ошибка COM-объектов или сертификат не верен", e);
				throw;
			}
			catch (CertificateNotFoundedException e)
			{
				SingletonBase<KIZApp>.Instance.Log.Write("Обработка документов очереди прервана - сертификат не был выбран", e);
				throw;
			}
			catch (Exception ex)
			{
                SingletonBase<KIZApp>.Instance.Log.Write("Обработка документов очереди - ошибка при получении документов", ex);
				throw;
			}

			this.ProcessQueueDocs();
		}

		private int GetAllBodies()
		{
			int bodyCount = 0;
			var docs = this._database.QueueDocItems.Where(x => !x.BodyLoaded);
			var template = ResourcesHelper.GetAsString(System.Reflection.Assembly.GetCallingAssembly(), "Alnotor.RFID.KIZ.WPF.Xml.RequestBody.xml");
			foreach (var doc in docs)
			{
				if (this.LoadBody(doc, template))
				{
					bodyCount++;
					// Saving after each body keeps BodyLoaded in step with the files already
					// written.
					this._database.SaveChanges();
				}
			}
			return bodyCount;
		}

		private bool LoadBody(QueueDocItem doc, string templateQuery)
		{
			bool result = false;
			try
			{
				string senderGln = ConfigBase<KIZSettings>.Instance.GLNForMarking;
				string certificate = ConfigBase<KIZSettings>.Instance.MarkingCertificateThumbprint;

				
				string message = templateQuery.Replace("##sender_gln##", senderGln).Replace("##output_id##", doc.OutputId.ToString());
				var bodyXml = XDocument.Parse(this._markingInteractionService.CommunicateMessageRX(message, ref certificate));

				string bodyFile = this.GetPathToBody(doc);
				bodyXml.Save(bodyFile);
				// BodyLoaded is set only after the file is saved. Any failure leaves it false and,
				// after logging, returns false, so the body is requested again in a later round.
				doc.BodyLoaded = true;
				result = true;
			}
			catch (Exception ex)
			{
				SingletonBase<KIZApp>.Instance.Log.Write("Ошибка получения тела документа " + doc.OutputId, ex);
			}
			return result;
		}

		private void ProcessQueueDocs()
		{
			var notLoadedDocs = this._database.QueueDocItems.Where(x => !x.LocalProcessed);
			foreach (var doc in notLoadedDocs)
			{
				this.ProcessDoc(doc);
			}
		}

		private void ProcessDoc(QueueDocItem doc)
		{
			// Unknown action ids leave LocalProcessed false; the save below runs on every branch.
			switch (doc.ActionId)
			{
				case 12: //формирование
				{
					bool procRes = this.ProcessDoc12(doc);
					if (procRes) doc.LocalProcessed = true;
					break;
				}
				case 30: //перемещение в напр. нашей ГЛН
				{
					bool procRes = this.ProcessDoc30(doc);
					if (procRes) doc.LocalProcessed = true;
					break;
				}
				case 31: //получение подтверждения получения перемещенного документа
				{
					bool procRes = this.ProcessDoc31(doc);
					if (procRes) doc.LocalProcessed = true;
					break;
				}
				default:
					break;
			}
			this._database.SaveChanges();
		}

		private bool ProcessDoc12(QueueDocItem doc)
		{
			try
			{
				// Reads the emit_signs section of the stored body; a missing element or a failed
				// parse throws, and the item is left for another run.
				var xDoc = XDocument.Load(this.GetPathToBody(doc))?.Element("response")?.Element("item_body")?.Element("emit_signs");

				int emitOrderId = (int) xDoc?.Element("emit_order_id");
				var emitDate = DateTime.Parse(xDoc.Element("emit_date").Value);
				var sendDate = DateTime.Parse(xDoc.Element("send_date").Value);

				// An emission already stored under the same order id is reused, and its positions
				// are matched by sign number.
				var emitDoc = this._database.EmitSignsDoc12s.FirstOrDefault(x => x.EmitOrderId == emitOrderId);
				if (emitDoc == null)
				{
					emitDoc = new EmitSignsDoc12 {EmitOrderId = emitOrderId, EmitDate = emitDate, SendDate = sendDate };
				}

				var emits = xDoc.Element("emits");

				var signTypes = emits.Elements("by_sign_type");
				foreach (var signType in signTypes)
				{
					int tnvedCode = (int)signType.Element("tnved_code");
					int signTypeIntValue = (int) signType.Element("sign_type");
					int originId = (int) signType.Element("origin_id");
					int signInitialType = (int)signType.Element("sign_initial_type");
					int signSizeType = (int)signType.Element("sign_size_type");

					var signGroup = signType.Element("signs");
					var signList = signGroup.Elements("sign").ToList();
					// Plain sign elements and unify elements go through one list; only unify
					// elements supply a GTIN and SGTIN.
					signList.AddRange(signGroup.Elements("unify"));
					foreach (var sign in signList)
					{
						string signNum = sign.Element("sign_num").Value;
						string signTId = sign.Element("sign_tid").Value;
						
						var pos = emitDoc.Positions.FirstOrDefault(x => x.SignNum.EqualsIgnoreCase(signNum)) ?? new EmitSignsDoc12Position();
						
						pos.TnvedCode = tnvedCode;
						pos.SignType = signTypeIntValue;
						pos.OriginId = originId;
						pos.SignInitialType = signInitialType;
						pos.SignSizeType = signSizeType;
						pos.SignNum = signNum.Trim();
						pos.SignTID = signTId.Trim();

						if (sign.Name == "unify")
						{
							pos.SignGtin = sign.Element("sign_gtin")?.Value;
							pos.Gs1Sgtin = sign.Element("gs1_sgtin")?.Value;
							pos.IsUnify = true;
						}

						emitDoc.Positions.Add(pos);
					}
				}
				this._database.EmitSignsDoc12s.Add(emitDoc);
				this._database.SaveChanges();

				//Разберем, отсканируем или добавим СИ в таблицу KIZEntity
				foreach (var pos in emitDoc.Positions)
				{
					// Each emitted sign is upserted into the KIZ table by sign number, ignoring
					// case.
					var kiz = this._database.KIZEntities.FirstOrDefault(x => x.SignNum.EqualsIgnoreCase(pos.SignNum));
					if (kiz == null)
					{
						kiz = new KIZEntity {SignNum = pos.SignNum};
						this._database.KIZEntities.Add(kiz);
					}

					kiz.EmitDate = emitDate;
					kiz.SignInitialType = (byte)pos.SignInitialType;
					kiz.EmitOrderId = emitOrderId.ToString();
					kiz.IsUnify = pos.IsUnify;
					// The byte casts keep only the low eight bits before the enum conversion; for
					// example, 258 becomes 2.
					kiz.OriginId = (SignOriginEnum)(int)(byte)pos.OriginId;
					kiz.SendDate = sendDate;
					kiz.SignSizeType = (SignSizeEnum)(int)(byte)pos.SignSizeType;
					kiz.SignTID = pos.SignTID;
					kiz.SignType = (SignTypeEnum)(int)(byte)pos.SignType;
					kiz.TNVED = pos.TnvedCode.ToString();
					kiz.SyncGISM = true;
					// GTIN and SGTIN are overwritten only when the emission supplied them, so
					// plain signs keep the values already stored.
					if(pos.SignGtin.IsNotNullOrEmpty())
						kiz.GTINFromGISM = pos.SignGtin;
					if(pos.Gs1Sgtin.IsNotNullOrEmpty())
						kiz.SGTIN96 = pos.Gs1Sgtin;
					
				}
				this._database.SaveChanges();
				return true;
			}
			catch (Exception e)
			{
				// Returning false leaves the item pending, so the whole emission is applied again
				// on the next run.
				SingletonBase<KIZApp>.Instance.Log.Write($"Ошибка обработки документа 12 [{doc.OutputId}]", e);
			}
			return false;
		}

		private bool ProcessDoc30(QueueDocItem doc)
		{
			try
			{
				var xDoc = XDocument.Load(this.GetPathToBody(doc)).Element("response").Element("item_body");
				// A move already stored under this order id makes the handler return true, so a
				// repeated queue item is marked applied without creating a second document.
				var orderId = (int)xDoc.Element("order_id");

				//проверка, может, документ был уже обработан
				if (this._database.IncomingMoveDocuments.Any(x => x.OrderId == orderId)) //уже есть в базе
				{
					return true; //отменяем обработку
				}
				
				var moveOrder = xDoc.Element("move_order");
				
				var senderGln = moveOrder.Element("sender_gln").Value;
				// SingleOrDefault throws when more than one organization has this GLN, which sends
				// the item to the catch.
				Organization senderOrg = this._database.Organizations.SingleOrDefault(x => x.GLN == senderGln);
				if (senderOrg == null)
				{
					var senderInfo = xDoc.Element("sender_info");
					string senderOrgName = senderInfo.Element("organisation_name").Value;
					string senderOrgInn = senderInfo.Element("ul")?.Element("inn")?.Value;
					string senderOrgKpp = senderInfo.Element("ul")?.Element("kpp")?.Value;
					senderOrg = new Organization { GLN = senderGln, FullName = senderOrgName, INN = senderOrgInn, KPP = senderOrgKpp, Favorite = true, IsGISMMember = true, IsFromExternalSource = true};
					this._database.Organizations.Add(senderOrg);
				}

				var incMoveDoc = new IncomingMoveDocument();
				incMoveDoc.OrderId = orderId;
				incMoveDoc.Sender = senderOrg;
				incMoveDoc.MoveDate = DateTime.Parse(moveOrder.Element("move_date").Value);
				incMoveDoc.MoveDocNum = moveOrder.Element("move_doc_num").Value;
				incMoveDoc.MoveDocDate = DateTime.Parse(moveOrder.Element("move_doc_date").Value);


				incMoveDoc.TurnoverType = (TurnoverTypeEnum)(int)(byte)(int)moveOrder.Element("turnover_type");

				foreach (var position in moveOrder.Element("order_details").Elements("sign"))
				{
					// A missing or unparsable cost or VAT leaves 0, since TryParse writes 0 on
					// failure; parsing uses the current culture.
					string costStr = position.Attribute("cost")?.Value; decimal cost = 0; decimal.TryParse(costStr, out cost);
					string vatStr = position.Attribute("vat_value")?.Value; decimal vat = 0; decimal.TryParse(vatStr, out vat);
					
					string signNumHex = position.Element("sign_num")?.Value;
					string signTid = position.Element("sign_tid")?.Value;
					string signSgtin = position.Element("sign_sgtin")?.Value;

					// An empty or non-SGTIN tag yields an empty GTIN, and then no dress model is
					// looked up.
					string gtin = this.GetGTIN(signSgtin);


					DressModel dm = null;
					if (gtin.IsNotNullOrEmpty())
						dm = ViewModelLocator.Instance.GetInstance<IMarkingExchangeService>().FindOrCreateDressModelByGtin(gtin);
					var decPos = new IncomingMovePosition {Price = cost, Nds = vat, DressModel = dm};
					decPos.Kiz.SignNum = signNumHex;
					decPos.Kiz.SignTID = signTid;
					decPos.Kiz.SGTIN96 = signSgtin;
					decPos.Kiz.GTIN = gtin;
					incMoveDoc.Positions.Add(decPos);
				}
				this._database.IncomingMoveDocuments.Add(incMoveDoc);

				this._database.SaveChanges();

				return true;
			}
			catch (Exception e)
			{
				SingletonBase<KIZApp>.Instance.Log.Write("Ошибка обработки документа " + doc.OutputId, e);
			}
			return false;
		}

		private bool ProcessDoc31(QueueDocItem doc)
		{
			try
			{
				var xDoc = XDocument.Load(this.GetPathToBody(doc)).Element("response").Element("item_body");
				// Only the first move_order_id anywhere in the body is used; if there is none,
				// First throws.
				var orderId = (int)xDoc.Descendants("move_order_id").First();

				// ищем док в бд по идентификатору заказа
				var markingExchangeDoc = this._database.MarkirovkaExchangeDocuments.FirstOrDefault(d => d.ObjectId == orderId);
				// The move is found through the exchange document whose ObjectId equals the order
				// id, then through that document's DocID.
				if (markingExchangeDoc != null)
				{
					// ищем перемещение, созданное/обработанное по этому документу
					var moveDoc = this._database.MoveDocuments.FirstOrDefault(d => d.LastExchangeDocument_DocID == markingExchangeDoc.DocID);

					if (moveDoc != null)
					{
						//освобождаем хранимые остатки КИЗов
						foreach (MovePosition p in moveDoc.Positions)
						{
							KIZEntity si = p.Kiz;
							if (si?.Owner?.DressModel != null)
							{
								// Each sign whose owner has a model goes back to remains, one unit
								// in the owner's store.
								this._remainsManager.AddToRemains(si.Owner.DressModel, 1, si.Owner.Store, si, false, "Отмена отгрузки получателем в ГИСМ");
							}
						}

						moveDoc.CanceledByReceiverAtGism = true;
					}
				}

				this._database.SaveChanges();

				// Also returns true when no matching exchange or move document exists, so such
				// items are marked applied and not retried.
				return true;
			}
			catch (Exception e)
			{
				SingletonBase<KIZApp>.Instance.Log.Write("Ошибка обработки документа " + doc.OutputId, e);
			}
			return false;
		}

		private string GetGTIN(string signSgtin)
		{
			if (signSgtin.IsNullOrEmpty())
				return string.Empty;

			// The SGTIN arrives as a binary digit string and is converted to hex before EPC
			// decoding; a tag of another scheme yields an empty string.
			var tag = Epc.Decode(HEXHelper.BinaryStringToHex(signSgtin)) as Epc.Sgtin;
			if (tag != null)
			{
				return tag.EAN13;
			}
			return string.Empty;
		}

		private string GetPathToBody(QueueDocItem doc)
		{
			// Body download and all handlers use this path, so BodyFileName must stay the same
			// between fetch and processing.
			return Path.Combine(SingletonBase<KIZApp>.Instance.GISMQueryFolder, doc.BodyFileName);
		}
	}
}
