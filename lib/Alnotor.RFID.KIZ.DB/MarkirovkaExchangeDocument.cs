using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Alnotor.RFID.KIZ.DB.Abstract;
using Newtonsoft.Json;

namespace Alnotor.RFID.KIZ.DB
{
    /// <summary>
    /// Состояние документа обмена с системой «Маркировка».
    /// </summary>
    public enum MarkirovkaExchangeDocumentStates
    {
        /// <summary>
        /// Created, not queued for sending.
        /// </summary>
        None = 0,
        /// <summary>
        /// Queued for sending.
        /// </summary>
        NotProcessed = 1,
        /// <summary>
        /// Sent; the receipt is awaited.
        /// </summary>
        WaitingAnswer = 2,
        /// <summary>
        /// A receipt came that is not final; receipts are asked for again.
        /// </summary>
        NoCriticalError = 3,
        /// <summary>
        /// The system failed while receiving; the document is sent again.
        /// </summary>
        SystemFailure = 4,
        Sucess = 5,
        Rejected = 6,

        // States of the earlier exchange format, kept for documents that have them.
        Unsended = 7,
        Posted = 8,
        Processing = 9,
        ObtainingStatus = 10,
        GetReceipt = 11,
        BlockNotApplied = 12,
        Correct = 13,
        NonCorrect = 14,
        Error = 15,
        SendedForRegister = 16,
        SendedForChangeState = 17,

        /// <summary>
        /// The earlier format's name of NotProcessed: a document put to NeedToSend is picked up by
        /// the next exchange.
        /// </summary>
        NeedToSend = NotProcessed
    }

    /// <summary>
    /// One sending of a document to the state marking system. The XML goes to a file named after
    /// DocID before the record is saved; the receipts are kept as tickets.
    /// </summary>
    public class MarkirovkaExchangeDocument
    {
        public MarkirovkaExchangeDocument()
        {
            Tickets = new List<MarkirovkaExchangeDocumentTicket>();
        }

        /// <summary>
        /// A new sending of the document; with needSend it is queued at once, otherwise it waits
        /// until the document is sent.
        /// </summary>
        public MarkirovkaExchangeDocument(ICanExchangeWithGism document, bool needSend)
            : this()
        {
            DocID = DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            State = needSend ? MarkirovkaExchangeDocumentStates.NotProcessed : MarkirovkaExchangeDocumentStates.None;
            Title = document.DocumentTitle;
            document.ExchangeDocuments.Add(this);
            SetParent(document);
        }

        public int ID { get; set; }

        /// <summary>
        /// Identifier in the names of the document's files.
        /// </summary>
        public string DocID { get; set; }

        public string Title { get; set; }

        public MarkirovkaExchangeDocumentStates State { get; set; }

        public string StateMessage { get; set; }

        public int NumberOfAttempts { get; set; }

        /// <summary>
        /// Identifiers the system gave when it took the document.
        /// </summary>
        public string Input_id { get; set; }

        public string Session_ui { get; set; }

        /// <summary>
        /// Number of the object the system made from the document.
        /// </summary>
        public int ObjectId { get; set; }

        public DateTime? SendingDateTime { get; set; }

        public DateTime? AcceptTime { get; set; }

        /// <summary>
        /// Hash of the last receipt, so that the same receipt is not recorded twice.
        /// </summary>
        public int LastTicketHash { get; set; }

        public ICollection<MarkirovkaExchangeDocumentTicket> Tickets { get; set; }

        /// <summary>
        /// The document still has to be sent.
        /// </summary>
        [NotMapped]
        public bool NeedSend => State == MarkirovkaExchangeDocumentStates.NotProcessed || State == MarkirovkaExchangeDocumentStates.SystemFailure;

        /// <summary>
        /// The document this is a sending of; set after loading, not stored.
        /// </summary>
        [NotMapped]
        public ICanExchangeWithGism Parent { get; private set; }

        public void SetParent(ICanExchangeWithGism parent)
        {
            Parent = parent;
            if (string.IsNullOrEmpty(Title) && parent != null)
                Title = parent.DocumentTitle;
        }

        public override string ToString()
        {
            return Title;
        }
    }

    /// <summary>
    /// Квитанция: one answer of the state system about a sent document.
    /// </summary>
    public class MarkirovkaExchangeDocumentTicket
    {
        public MarkirovkaExchangeDocumentTicket()
        {
        }

        public MarkirovkaExchangeDocumentTicket(MarkirovkaExchangeDocument parent)
        {
            Parent = parent;
        }

        public int ID { get; set; }

        [Required]
        public MarkirovkaExchangeDocument Parent { get; set; }

        public States State { get; set; }

        public string Session_ui { get; set; }

        public DateTime AcceptTime { get; set; }

        public string FailureText { get; set; }

        public RejectTypes RejectType { get; set; }

        public string RejectReason { get; set; }

        public ModerationTypes ModerationType { get; set; }

        public string ModerationDescription { get; set; }

        /// <summary>
        /// Errors of the query, stored as JSON (ErrorsData).
        /// </summary>
        [NotMapped]
        public List<QueryError> Errors
        {
            get { return string.IsNullOrEmpty(ErrorsData) ? new List<QueryError>() : JsonConvert.DeserializeObject<List<QueryError>>(ErrorsData); }
            set { ErrorsData = value == null || value.Count == 0 ? null : JsonConvert.SerializeObject(value); }
        }

        public string ErrorsData { get; set; }

        /// <summary>
        /// The answer as a text for the user.
        /// </summary>
        public override string ToString()
        {
            switch (State)
            {
                case States.Success:
                    return "Документ принят";
                case States.QueryError:
                    return "Ошибки в документе: " + string.Join("; ", Errors.Select(x => x.ToString()));
                case States.SystemFailure:
                case States.RequestSystemFailure:
                    return "Сбой системы: " + FailureText;
                case States.Reject:
                    return $"Отказ ({RejectType}): {RejectReason}";
                case States.Moderation:
                    return $"На модерации ({ModerationType}): {ModerationDescription}";
                case States.CriticalError:
                    return "Критическая ошибка: " + FailureText;
                default:
                    return "Ответ не распознан";
            }
        }

        public enum States
        {
            Undefined = 0,
            Success = 1,
            QueryError = 2,
            SystemFailure = 3,
            RequestSystemFailure = 4,
            CriticalError = 5,
            Reject = 6,
            Moderation = 7
        }

        public enum RejectTypes
        {
            Recall = 0,
            DeniedAction = 1,
            UserFilterReason = 2,
            SystemFilterReason = 3
        }

        public enum ModerationTypes
        {
            UserFilterReason = 0,
            SystemFilterReason = 1
        }

        /// <summary>
        /// One error of a query: its code, text and the value it is about.
        /// </summary>
        public class QueryError
        {
            public string ErrorCode { get; set; }

            public string ErrorDesc { get; set; }

            public string Value { get; set; }

            public override string ToString()
            {
                return string.IsNullOrEmpty(Value) ? $"{ErrorCode}: {ErrorDesc}" : $"{ErrorCode}: {ErrorDesc} ({Value})";
            }
        }
    }
}
