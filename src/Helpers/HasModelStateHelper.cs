using System.Linq;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.DataModels;

namespace Alnotor.RFID.KIZ.WPF.Helpers
{
    /// <summary>
    /// Tells whether concrete models were built from a template (of a size and colour, when they
    /// are given), and whether one of them already has a GTIN, which protects what it uses.
    /// </summary>
    public static class HasModelStateHelper
    {
        public static HasModelState HasModelWithGTIN(DressModelTemplate template, Size size = null, Color color = null)
        {
            if (template == null)
                return HasModelState.Null;

            var models = template.DressModelInstants
                .Where(m => (size == null || m.Size.Name == size.Name) && (color == null || m.Color.Name == color.Name))
                .ToList();
            if (models.Count == 0)
                return HasModelState.No;
            return models.Any(m => !string.IsNullOrEmpty(m.GTIN)) ? HasModelState.YesWithGTIN : HasModelState.YesWithoutGTIN;
        }
    }
}
