/*
 * Display enums for the WPF app: activation-date choices, KIZ list filters whose Description
 * attributes hold the shown captions, and three warehouse view layouts.
 */
namespace Alnotor.RFID.KIZ.WPF
{
    using System.ComponentModel;

    public enum GTINActivationDateType
    {
        Сегодня = 0,
        Завтра = 1,
        ЧерезНеделю = 2,
        КонецГода = 3
    }

    public enum TypeShowKiz
    {
        [Description("Все")] AtStore,
        [Description("Свободные")] Unmarked,
        [Description("В наличии")] Exist,
        [Description("Выбывшие")] Out,
    }

    public enum WarehouseViewMode
    {
        Table = 0,
        Card = 1,
        List = 2
    }
}
