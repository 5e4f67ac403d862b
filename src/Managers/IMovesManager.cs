/*
 * Lists incoming and outgoing move documents and deletes, saves or trims them.
 */
namespace Alnotor.RFID.KIZ.WPF.Managers
{
    using System.Collections.Generic;
    using Alnotor.RFID.KIZ.DB.Moves;
    using Alnotor.RFID.KIZ.DB.MoveCommits;

    public interface IMovesManager
    {
        ICollection<IncomingMoveDocument> IncomingMovesList { get; }
        ICollection<MoveDocument> MovesList { get; }
        void DeleteDocument(MoveDocument document);
        /// <summary>
        /// Saving takes the positions removed during editing along with the document.
        /// </summary>
        void SaveDocument(MoveDocument doc, IEnumerable<MovePosition> deletedPositions);
        void RemovePosition(MovePosition pos);
    }
}
