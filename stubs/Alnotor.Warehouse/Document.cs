/*
 * Stand-in for the documents of the data-collection terminal platform: a document made on the
 * terminal, with the items scanned into it and their fields. StorageConnector keeps each document in
 * the file Documents\<document type>\<Id>.json of the app instance's folder, in the form
 *
 *     { "Name": "...", "CurrentItems": [ { "ProductId": "...", "Fields": { "КИЗ": "...", "TID": "..." } } ] }
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Alnotor.Warehouse
{
    public class Document
    {
        /// <summary>
        /// The name of the document's file.
        /// </summary>
        [JsonIgnore]
        public string Id { get; internal set; }

        /// <summary>
        /// The folder the document's file lies in.
        /// </summary>
        [JsonIgnore]
        public string DocumentTypeName { get; internal set; }

        public string Name { get; set; }

        /// <summary>
        /// The items scanned on the terminal.
        /// </summary>
        public List<DocumentItem> CurrentItems { get; } = new List<DocumentItem>();
    }

    public class DocumentItem
    {
        public string ProductId { get; set; }

        /// <summary>
        /// The product of the instance with ProductId; null when the instance has none.
        /// </summary>
        [JsonIgnore]
        public Product Product { get; internal set; }

        [JsonIgnore]
        public string ProductName
        {
            get { return Product != null ? Product.Name : null; }
        }

        public Dictionary<string, object> Fields { get; } = new Dictionary<string, object>();

        /// <summary>
        /// The value of the item's field; null when the item has no such field.
        /// </summary>
        public object GetField(string name)
        {
            object value;
            return Fields.TryGetValue(name, out value) ? value : null;
        }
    }

    public class DocumentCollection : List<Document>
    {
    }
}
