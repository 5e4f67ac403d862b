namespace Alnotor.RFID.KIZ.WPF.DataModels
{
    /// <summary>
    /// Null has its own value, 3, rather than being a nullable enum, so it can be stored and
    /// compared like the others.
    /// </summary>
    public enum HasModelState
    {
        No = 0,
        YesWithoutGTIN = 1,
        YesWithGTIN = 2,
        Null = 3,
        // The same states under the names DressModelDataModel gives them.
        Yes = YesWithoutGTIN,
        YesNotActive = YesWithGTIN
    }
}
