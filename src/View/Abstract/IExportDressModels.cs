using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// Screen of the model export to Excel and to the terminal.
    /// </summary>
    public interface IExportDressModels : IView
    {
    }
}
