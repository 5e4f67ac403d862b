/*
 * Marks and unmarks KIZ entities, and binds a KIZ from GISM to a remain within a sync session.
 */
namespace Alnotor.RFID.KIZ.WPF.Managers
{
    using Alnotor.RFID.KIZ.DB;

    public interface IMarkingManager
    {
        /// <summary>
        /// productType defaults to unit.
        /// </summary>
        MarkingItem MarkItem(MarkingSession session, Remain remain, KIZEntity kiz,
            MarkingItemProductType productType = MarkingItemProductType.unit);

        void UnMarkItem(KIZEntity kiz);

        GismStokedMarkedKizSyncItem BindKizFromGism(GismStokedMarkedKizSyncSession kizSyncSession, Remain remain,
            KIZEntity kiz);
    }
}
