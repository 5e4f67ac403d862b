/*
 * Removes and restores dress model templates, matching the remove and recover pair on dress
 * models.
 */
namespace Alnotor.RFID.KIZ.WPF.Managers
{
    using DB;

    public interface IDressModelTemplateManager
    {
        void RemoveTemplate(DressModelTemplate template);
        void RecoverTemplate(DressModelTemplate template);
    }
}
