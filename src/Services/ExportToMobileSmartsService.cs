/*
 * Uploads the Source rows as products to warehouse storage through a StorageConnector created once
 * per service instance. Initialization needs DbId set and a current app that SelectCurrentApp
 * returns for it. Export turns each row into a product whose id, and the barcode of its single
 * piece packing, is the row's GTIN. The products are then sent in one begin, upload and end batch,
 * and the connector is disconnected afterwards even when the upload throws.
 */
using System.Data;
using Alnotor.Warehouse;

namespace Alnotor.RFID.KIZ.WPF.Services
{
    public class ExportToMobileSmartsService : ExportNomenclatureService
    {
        private StorageConnector _storageConnector;

        public ExportToMobileSmartsService()
        {
            _storageConnector= new StorageConnector();
        }

        public string DbId { get; set; }

        protected override bool OnInitializing()
        {
            if (string.IsNullOrEmpty(DbId))
            {
                return false;
            }

            if (_storageConnector.SelectCurrentApp(DbId) == null)
            {
                return false;
            }

            return true;
        }

        protected override bool OnExport(DataTable data)
        {
            bool result = false;

            var products = new ProductCollection();

            foreach (DataRow dataRow in data.Rows)
            {
                // Read with "as string", so a DBNull or non-string cell gives a null id and
                // barcode rather than an exception.
                var gtin = dataRow[NomenclatureIndexes.COLUMN_GTIN] as string;

                var product = new Product{
                    Id = gtin,
                    Name = dataRow[NomenclatureIndexes.COLUMN_DESCRIPTION] as string};

                var packing = new Packing {Id ="1", Name = "шт", UnitsQuantity = 1, Barcode = gtin};
                product.Packings.Add(packing);
                product.BasePackingId = packing.Id;

                products.Add(product);
            }

            // With no rows nothing is uploaded, Disconnect is not called, and the result is false.
            if (products.Count>0)
            {
                try
                {
                    _storageConnector.BeginUploadProducts(true, true, true);
                    _storageConnector.UploadProducts(products);
                    _storageConnector.EndUploadProducts();

                    result = true;

                }
                catch
                {
                    throw;
                }
                finally
                {
                    _storageConnector.Disconnect();
                }
            }
            return result;


        }

    
    }
}
