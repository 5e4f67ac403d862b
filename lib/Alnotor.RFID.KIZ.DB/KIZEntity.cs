using System;
using System.ComponentModel.DataAnnotations.Schema;
using Alnotor.RFID.KIZ.DB.Abstract;

namespace Alnotor.RFID.KIZ.DB
{
    /// <summary>
    /// A control identification mark (KIZ) with its RFID tag. A KIZ is marked while it is bound
    /// to a stock line (Owner); a free KIZ has no owner.
    /// </summary>
    public class KIZEntity : IHidable, ILogTrackerEntity
    {
        public int ID { get; set; }

        /// <summary>
        /// Номер КИЗ.
        /// </summary>
        public string SignNum { get; set; }

        /// <summary>
        /// TID of the tag the KIZ was issued on.
        /// </summary>
        public string SignTID { get; set; }

        /// <summary>
        /// Tag id the program wrote the KIZ to.
        /// </summary>
        public string WritedTagId { get; set; }

        public string SGTIN96 { get; set; }

        public string Sgtin96_Uri { get; set; }

        public string TagIdFromGism { get; set; }

        public string GTINFromGISM { get; set; }

        /// <summary>
        /// Order the KIZ was issued under (a number kept as text).
        /// </summary>
        public string EmitOrderId { get; set; }

        public DateTime EmitDate { get; set; }

        public DateTime SendDate { get; set; }

        /// <summary>
        /// Customs code the KIZ was issued for.
        /// </summary>
        public string TNVED { get; set; }

        public SignTypeEnum SignType { get; set; }

        public SignOriginEnum OriginId { get; set; }

        public SignSizeEnum SignSizeType { get; set; }

        public byte SignInitialType { get; set; }

        public bool IsUnify { get; set; }

        public bool SyncGISM { get; set; }

        /// <summary>
        /// What the state marking system says; null while unknown.
        /// </summary>
        public bool? IsMarkedInGISM { get; set; }

        public bool IsHide { get; set; }

        /// <summary>
        /// Stock line (model and store) the KIZ is marked with; null for a free KIZ.
        /// </summary>
        public Remain Owner { get; set; }

        [NotMapped]
        public bool IsMarked => Owner != null;

        [NotMapped]
        public bool IsUnMarked => Owner == null;

        /// <summary>
        /// Name of the model the KIZ is marked with.
        /// </summary>
        [NotMapped]
        public string MarkedModelName => Owner?.DressModel?.CorrectFullName;

        /// <summary>
        /// The GTIN known from the state system, else the GTIN of the marked model.
        /// </summary>
        [NotMapped]
        public string GTIN => string.IsNullOrEmpty(GTINFromGISM) ? Owner?.DressModel?.GTIN : GTINFromGISM;

        int ILogTrackerEntity.Id => ID;

        public override string ToString()
        {
            return SignNum;
        }
    }
}
