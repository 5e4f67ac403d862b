using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.ViewModel
{
    /// <summary>
    /// Панель выбора контрагентов работает в нескольких режимах
    /// </summary>
    public enum ContractorViewMode
    {
        ALL,
        FAVORITE,
        FROMMARKING
    }
}
