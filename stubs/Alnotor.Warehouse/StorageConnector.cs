/*
 * Stand-in for the connection to a database of the data-collection terminal platform. Here the
 * database is the app instance's folder (see AppsManager): the products are the file Products.json
 * (a JSON array of Product), the documents the files Documents\<document type>\<Id>.json (see
 * Document). Select the instance first; Disconnect drops it.
 */
using System;
using System.IO;
using System.Linq;
using Alnotor.Infrastructure;
using Newtonsoft.Json;

namespace Alnotor.Warehouse
{
    public class StorageConnector
    {
        private const string NoAppSelected = "Не выбрана база терминала сбора данных";

        private AppInstance _app;
        private ProductCollection _upload;
        private bool _replaceAll;
        private bool _updateExisting;
        private bool _addNew;

        /// <summary>
        /// Connects to the app instance with this Id or connection string; null when there is none.
        /// </summary>
        public AppInstance SelectCurrentApp(string idOrConnectionString)
        {
            _app = new AppsManager().GetAppInstances(true)
                .FirstOrDefault(x => x.Id == idOrConnectionString || x.ConnectionString == idOrConnectionString);
            return _app;
        }

        public void Disconnect()
        {
            _app = null;
            _upload = null;
        }

        /// <summary>
        /// The documents of the type, by file name; <paramref name="withItems"/> false leaves out their
        /// items.
        /// </summary>
        public DocumentCollection GetDocuments(string documentTypeName, bool withItems)
        {
            var documents = new DocumentCollection();
            var dir = Path.Combine(AppFolder, "Documents", documentTypeName);
            if (!Directory.Exists(dir))
                return documents;

            var products = ReadProducts();
            foreach (var file in Directory.GetFiles(dir, "*.json").OrderBy(x => x, StringComparer.OrdinalIgnoreCase))
            {
                var document = JsonConvert.DeserializeObject<Document>(File.ReadAllText(file));
                document.Id = Path.GetFileNameWithoutExtension(file);
                document.DocumentTypeName = documentTypeName;
                if (!withItems)
                    document.CurrentItems.Clear();
                foreach (var item in document.CurrentItems)
                    item.Product = products.FirstOrDefault(x => x.Id == item.ProductId);
                documents.Add(document);
            }
            return documents;
        }

        /// <summary>
        /// Deletes the documents from the instance.
        /// </summary>
        public void RemoveDocuments(DocumentCollection documents)
        {
            foreach (var document in documents)
                File.Delete(Path.Combine(AppFolder, "Documents", document.DocumentTypeName, document.Id + ".json"));
        }

        /// <summary>
        /// Starts an upload of products, written by EndUploadProducts: <paramref name="replaceAll"/>
        /// drops the products that are not uploaded, <paramref name="updateExisting"/> replaces a
        /// product of the same Id, <paramref name="addNew"/> adds the ones the instance lacks.
        /// </summary>
        public void BeginUploadProducts(bool replaceAll, bool updateExisting, bool addNew)
        {
            if (_app == null)
                throw new InvalidOperationException(NoAppSelected);
            _upload = new ProductCollection();
            _replaceAll = replaceAll;
            _updateExisting = updateExisting;
            _addNew = addNew;
        }

        public void UploadProducts(ProductCollection products)
        {
            if (_upload == null)
                throw new InvalidOperationException("Загрузка товаров не начата");
            _upload.AddRange(products);
        }

        public void EndUploadProducts()
        {
            if (_upload == null)
                throw new InvalidOperationException("Загрузка товаров не начата");

            var products = _replaceAll ? new ProductCollection() : ReadProducts();
            foreach (var product in _upload)
            {
                var index = products.FindIndex(x => x.Id == product.Id);
                if (index >= 0 && _updateExisting)
                    products[index] = product;
                else if (index < 0 && (_addNew || _replaceAll))
                    products.Add(product);
            }
            File.WriteAllText(ProductsFile, JsonConvert.SerializeObject(products, Formatting.Indented));
            _upload = null;
        }

        private string AppFolder
        {
            get
            {
                if (_app == null)
                    throw new InvalidOperationException(NoAppSelected);
                return _app.ConnectionString;
            }
        }

        private string ProductsFile
        {
            get { return Path.Combine(AppFolder, "Products.json"); }
        }

        private ProductCollection ReadProducts()
        {
            if (!File.Exists(ProductsFile))
                return new ProductCollection();
            return JsonConvert.DeserializeObject<ProductCollection>(File.ReadAllText(ProductsFile));
        }
    }
}
