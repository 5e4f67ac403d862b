using System;
using System.Collections.Generic;

namespace Alnotor.RFID.KIZ.DB.IncomingDocs
{
    /// <summary>
    /// An item of the state system's outgoing queue: a document addressed to us. Its body is
    /// downloaded to a file, then processed by its action id (12 issue of KIZes, 30 incoming
    /// shipment, 31 cancelled shipment).
    /// </summary>
    public class QueueDocItem
    {
        public QueueDocItem()
        {
        }

        public QueueDocItem(int actionId, long outputId, DateTime date)
        {
            ActionId = actionId;
            OutputId = outputId;
            ProcessDate = date;
            BodyFileName = $"Queue_{actionId}_{outputId}.xml";
        }

        public int Id { get; set; }

        public int ActionId { get; set; }

        /// <summary>
        /// Number of the item in the queue.
        /// </summary>
        public long OutputId { get; set; }

        /// <summary>
        /// When the state system made the document.
        /// </summary>
        public DateTime ProcessDate { get; set; }

        /// <summary>
        /// Name of the body's file in the queue folder.
        /// </summary>
        public string BodyFileName { get; set; }

        public bool BodyLoaded { get; set; }

        public bool LocalProcessed { get; set; }
    }

    /// <summary>
    /// Выпуск КИЗ (queue action 12): the KIZes issued under one order.
    /// </summary>
    public class EmitSignsDoc12
    {
        public EmitSignsDoc12()
        {
            Positions = new List<EmitSignsDoc12Position>();
        }

        public int Id { get; set; }

        public int EmitOrderId { get; set; }

        public DateTime EmitDate { get; set; }

        public DateTime SendDate { get; set; }

        public ICollection<EmitSignsDoc12Position> Positions { get; set; }
    }

    /// <summary>
    /// One issued KIZ, with the state system's codes as they came.
    /// </summary>
    public class EmitSignsDoc12Position
    {
        public int Id { get; set; }

        public string SignNum { get; set; }

        public string SignTID { get; set; }

        public int TnvedCode { get; set; }

        public int SignType { get; set; }

        public int OriginId { get; set; }

        public int SignInitialType { get; set; }

        public int SignSizeType { get; set; }

        public bool IsUnify { get; set; }

        public string SignGtin { get; set; }

        public string Gs1Sgtin { get; set; }
    }
}
