/*
 * Changes and queries stock remains: adding models, applying and rejecting movements, and finding
 * the remain for a KIZ.
 */
namespace Alnotor.RFID.KIZ.WPF.Managers
{
    using System.Collections.Generic;
    using Alnotor.RFID.KIZ.DB;

    public interface IRemainsManager
    {
        /// <summary>
        /// Only model and count are required. The rest default to no store, no KIZ, saveAfter true
        /// and an empty description.
        /// </summary>
        void AddToRemains(DressModel model, int count, Store store = null, KIZEntity kiz = null, bool saveAfter = true,
            string description = "");

        void DoMovement(RemainMovement movement);

        Remain GetRemainByKiz(KIZEntity kiz);
        Remain GetRemainByKizSignum(string sigNum);

        void RejectRemainMovement(KIZEntity kiz);

        void CancelRejectRemainMovement(List<KIZEntity> positionList);
    }
}
