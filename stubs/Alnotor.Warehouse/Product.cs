/*
 * Stand-in for the products of the data-collection terminal platform: what the terminal knows of an
 * item (a product with its packings and their barcodes). StorageConnector keeps them in the file
 * Products.json of the app instance's folder.
 */
using System.Collections.Generic;

namespace Alnotor.Warehouse
{
    public class Product
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public List<Packing> Packings { get; } = new List<Packing>();

        /// <summary>
        /// The Id of the packing the quantities of the product are counted in.
        /// </summary>
        public string BasePackingId { get; set; }
    }

    /// <summary>
    /// A packing of a product: how many base units it holds and the barcode it is scanned by.
    /// </summary>
    public class Packing
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public int UnitsQuantity { get; set; }

        public string Barcode { get; set; }
    }

    public class ProductCollection : List<Product>
    {
    }
}
