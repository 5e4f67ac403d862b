using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Alnotor.RFID.KIZ.DB.Abstract;

namespace Alnotor.RFID.KIZ.DB
{
    /// <summary>
    /// Остаток: the stock of one model in one store (no store is the main warehouse). Unmarked
    /// and marked units are counted apart; the counters are changed by the stock movements.
    /// </summary>
    public class Remain : IHidable, ILogTrackerEntity
    {
        public Remain()
        {
            KIZes = new List<KIZEntity>();
            RemainMovements = new List<RemainMovement>();
        }

        public Remain(DressModel dressModel, Store store)
            : this()
        {
            DressModel = dressModel;
            Store = store;
        }

        public int ID { get; set; }

        [Required]
        public DressModel DressModel { get; set; }

        public Store Store { get; set; }

        public int UnmarkedCount { get; set; }

        public int MarkedCount { get; set; }

        /// <summary>
        /// The KIZes marked with this stock line.
        /// </summary>
        [InverseProperty("Owner")]
        public ICollection<KIZEntity> KIZes { get; set; }

        public ICollection<RemainMovement> RemainMovements { get; set; }

        /// <summary>
        /// A stock line is hidden with its model.
        /// </summary>
        [NotMapped]
        public bool IsHide => DressModel?.IsHide ?? false;

        bool IHidable.IsHide
        {
            get { return IsHide; }
            set { throw new NotSupportedException("Остаток скрывается вместе с моделью"); }
        }

        int ILogTrackerEntity.Id => ID;
    }

    /// <summary>
    /// Движение остатка: a change of a stock line by Shift units, of one KIZ (marked units) or
    /// without one (unmarked units).
    /// </summary>
    public class RemainMovement
    {
        public int ID { get; set; }

        public DateTime Date { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Signed number of units.
        /// </summary>
        public int Shift { get; set; }

        [Required]
        public Remain Remain { get; set; }

        public DressModel DressModel { get; set; }

        public Store Store { get; set; }

        public KIZEntity KIZ { get; set; }
    }
}
