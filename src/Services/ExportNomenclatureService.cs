/*
 * Defines the export flow for a DataTable. Export runs only when Source is set, then calls the
 * subclass's OnInitializing and OnExport(Source), stopping at the first false.
 */
using System.Data;

namespace Alnotor.RFID.KIZ.WPF.Services
{
    public abstract class ExportNomenclatureService
    {
        public DataTable Source { get; set; }

        public bool IsTSDExport { get; set; }

        private bool IsValid
        {
            get { return Source != null; }
        }

        protected abstract bool OnInitializing();
        protected abstract bool OnExport(DataTable data);

        public bool Export()
        {
            return IsValid && OnInitializing() && OnExport(Source);
        }

    }
}
