using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Alnotor.RFID.KIZ.DB.Abstract;
using Alnotor.RFID.KIZ.DB.Documents;

namespace Alnotor.RFID.KIZ.DB
{
    /// <summary>
    /// A session that binds KIZes already marked in the state system to models in stock.
    /// </summary>
    public class GismStokedMarkedKizSyncSession : IDocument
    {
        public GismStokedMarkedKizSyncSession()
        {
            CreateDateTime = DateTime.Now;
            SyncItemCollection = new List<GismStokedMarkedKizSyncItem>();
        }

        public int ID { get; set; }

        public DateTime CreateDateTime { get; set; }

        public ICollection<GismStokedMarkedKizSyncItem> SyncItemCollection { get; set; }

        [NotMapped]
        public string DocumentTypeString => "Привязка маркированных КИЗ";

        [NotMapped]
        public string DocumentTitle => DocumentTexts.Title(DocumentTypeString, ID == 0 ? null : ID.ToString(), CreateDateTime);

        [NotMapped]
        public int RowCount => SyncItemCollection?.Count ?? 0;
    }

    /// <summary>
    /// One KIZ bound to a model in a sync session.
    /// </summary>
    public class GismStokedMarkedKizSyncItem
    {
        public int ID { get; set; }

        [Required]
        public KIZEntity Kiz { get; set; }

        [Required]
        public DressModel DressModel { get; set; }

        public GismStokedMarkedKizSyncSession Session { get; set; }
    }
}
