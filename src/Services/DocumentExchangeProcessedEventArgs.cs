/*
 * Carries one exchange run's outcome to event handlers: start time, optional finish time, the
 * exchange documents it processed and any communication error message.
 */
using System;
using System.Collections.Generic;
using Alnotor.RFID.KIZ.DB;

namespace Alnotor.RFID.KIZ.WPF.Services
{
	public class DocumentExchangeProcessedEventArgs : EventArgs
	{
		public DocumentExchangeProcessedEventArgs(DateTime start, DateTime? finish, List<MarkirovkaExchangeDocument> docs, string communicateExceptionMessage)
		{
			this.Start = start;
			this.Finish = finish;
			this.ProcessedDocuments = docs;
			this.CommunicateExceptionMessage = communicateExceptionMessage;
		}

		public DateTime? Start { get; }

		public DateTime? Finish { get; }

		public List<MarkirovkaExchangeDocument> ProcessedDocuments { get; }

		public string CommunicateExceptionMessage { get; }

		/// <summary>
		/// True when a communication error message was supplied.
		/// </summary>
		public bool IsCommunicateException => this.CommunicateExceptionMessage.IsNotNullOrEmpty();
	}
}
