/*
 * Finds, creates, removes and restores dress models. A model is keyed by template, color, size and
 * a painted flag, or looked up by GTIN or by brand and full name.
 */
namespace Alnotor.RFID.KIZ.WPF.Managers
{
    using Alnotor.RFID.KIZ.DB;
    using View.Import;

    public interface IDressModelManager
    {
        /// <summary>
        /// fCreated tells the caller whether the returned model was newly created rather than
        /// found.
        /// </summary>
        DressModel GetOrCreateModel(DressModelTemplate template, Color color, Size size, bool painted, out bool fCreated);
        DressModel GetWithoutGtinOrCreateModel(DressModelTemplate template, Color color, Size size, bool painted, out bool fCreated);
        void RemoveDressModel(DressModel model);
        void RecoverDressModel(DressModel model);
        DressModel TryGetModel(DressModelTemplate template, Color color, Size size, bool painted);
        DressModel GetModelByGtin(string gtin);

        DressModel GetModelByBrandAndFullName(BrandName brand, string fullName);

        bool HasModelWithSameName(string name);

        void RaiseDressModelListChange();

        void UpdateDressModel(DressModel dressModel, SheetRow rowSheet);
    }
}
