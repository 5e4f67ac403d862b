using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Alnotor.RFID.KIZ.DB.Stores
{
    /// <summary>
    /// Перемещение между своими складами.
    /// </summary>
    public class StoreMovementDocument
    {
        public StoreMovementDocument()
        {
            Date = DateTime.Now;
            MovementPositions = new List<StoreMovementPosition>();
        }

        public int ID { get; set; }

        public DateTime Date { get; set; }

        /// <summary>
        /// Склад-отправитель; null for the main warehouse.
        /// </summary>
        public Store SourceStore { get; set; }

        /// <summary>
        /// Склад-получатель; null for the main warehouse.
        /// </summary>
        public Store DistanceStore { get; set; }

        public ICollection<StoreMovementPosition> MovementPositions { get; set; }
    }

    /// <summary>
    /// One KIZ moved.
    /// </summary>
    public class StoreMovementPosition
    {
        public int ID { get; set; }

        [Required]
        public KIZEntity KIZEntity { get; set; }

        public StoreMovementDocument MovementDocument { get; set; }
    }
}
