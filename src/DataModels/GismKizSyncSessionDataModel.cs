/*
 * Read-only display wrapper over a GismStokedMarkedKizSyncSession that exposes the session itself
 * and its creation time, type string, title and row count. It uses the same property names that
 * DocExchangeDataModel uses for these fields.
 */
using Alnotor.RFID.KIZ.DB;
using System;

namespace Alnotor.RFID.KIZ.WPF.DataModels
{
	public class GismKizSyncSessionDataModel
	{
		private GismStokedMarkedKizSyncSession _markedKizSyncSession;

		public GismKizSyncSessionDataModel(GismStokedMarkedKizSyncSession  markedKizSyncSession)
		{
			_markedKizSyncSession = markedKizSyncSession;
		}

		public GismStokedMarkedKizSyncSession  MarkedKizSyncSession
		{
			get { return _markedKizSyncSession; }
		}

		public DateTime CreateDateTime
		{
			get { return _markedKizSyncSession.CreateDateTime; }
		}

		public String DocumentTypeString
		{
			get { return _markedKizSyncSession.DocumentTypeString; }
		}

		public string DocumentTitle
		{
			get { return _markedKizSyncSession.DocumentTitle; }
		}

		public Int32 RowCount
		{
			get { return _markedKizSyncSession.RowCount; }
		}
	}
}
