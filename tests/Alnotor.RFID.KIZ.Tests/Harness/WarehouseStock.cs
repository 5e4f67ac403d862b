using System;
using System.Linq;
using Alnotor.RFID.KIZ.DB;

namespace Alnotor.RFID.KIZ.Tests.Harness
{
    /// <summary>
    /// Models, stock and KIZ in a test kernel's database, made with the program's own managers.
    /// </summary>
    public static class WarehouseStock
    {
        /// <summary>
        /// A saved template of the reference items the database is seeded with, and a brand.
        /// </summary>
        public static DressModelTemplate Template(TestKernel kernel, string modelName)
        {
            var db = kernel.Database;
            var template = new DressModelTemplate
            {
                ModelName = modelName,
                BrandName = new BrandName { Name = "Бренд" },
                LabelName = db.LabelNames.First(),
                MainFur = db.FurTypes.First(),
                Country = db.Countries.First()
            };
            db.DressModelTemplates.Add(template);
            db.SaveChanges();
            return template;
        }

        /// <summary>
        /// The template's model in the size with this index, with its stock at the store (null is
        /// the warehouse).
        /// </summary>
        public static Remain Stock(TestKernel kernel, DressModelTemplate template, int size, int count, Store store = null, string gtin = null)
        {
            var db = kernel.Database;
            bool created;
            var model = db.DatabaseManagerFactory.DressModelManager.GetOrCreateModel(template, db.Colors.First(), db.Sizes.ElementAt(size), false, out created);
            model.GTIN = gtin;
            model.FullName = model.GenerateFullName();
            model.Price = 1000;
            db.DatabaseManagerFactory.RemainsManager.AddToRemains(model, count, store);
            return db.Remains.Single(x => x.DressModel == model && x.Store == store);
        }

        /// <summary>
        /// Reads what is stored, through a new context over the database's connection.
        /// </summary>
        public static T Stored<T>(TestKernel kernel, Func<Context, T> read)
        {
            var result = default(T);
            kernel.Database.Do(context => result = read(context), false);
            return result;
        }

        public static KIZEntity Kiz(TestKernel kernel, string signNum, string tid = null)
        {
            var kiz = new KIZEntity { SignNum = signNum, SignTID = tid };
            kernel.Database.KIZEntities.Add(kiz);
            kernel.Database.SaveChanges();
            return kiz;
        }
    }
}
