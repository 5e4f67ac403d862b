using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// Screen of the model import from Excel.
    /// </summary>
    public interface IImportDressModels : IView
    {
    }
}
