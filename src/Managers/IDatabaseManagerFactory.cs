/*
 * Gives one access point to the IDatabase and to eight domain managers: remains, dress models,
 * KIZ, marking, sales, templates, stores and moves.
 */
namespace Alnotor.RFID.KIZ.WPF.Managers
{
    using Alnotor.RFID.KIZ.DB;
    using Alnotor.RFID.KIZ.WPF.Services;

    public interface IDatabaseManagerFactory
    {
        IDatabase Database { get; }
        IRemainsManager RemainsManager { get; }
        IDressModelManager DressModelManager { get; }
        IKIZManager KIZManager { get; }
        IMarkingManager MarkingManager { get; }
        ISalesManager SalesManager { get; }
        IDressModelTemplateManager DressModelTemplateManager { get; }
        IStoreManager StoreManager { get; }
        IMovesManager MovesManager { get; }
    }
}
