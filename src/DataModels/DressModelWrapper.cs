/*
 * Holds a dress model together with a GTIN and an error text that are filled in later.
 */
using Alnotor.RFID.KIZ.DB;

namespace Alnotor.RFID.KIZ.WPF.DataModels
{
    public class DressModelWrapper
    {
        public DressModelWrapper(DressModel dressModel)
        {
            DressModel = dressModel;
        }
        public DressModel DressModel { get; private set; }
        public string GTIN { get; set; }
        public string Error { get; set; }

        /// <summary>
        /// True only for an empty GTIN with a non-empty error: ("", "x") gives true, while ("123",
        /// "x") gives false.
        /// </summary>
        public static bool IsError(string gtin, string error)
        {
            return string.IsNullOrEmpty(gtin) && string.IsNullOrEmpty(error) == false;
        }
    }
}
