/*
 * Acts both as the Ninject module that registers the data managers and the database as singletons,
 * and as the factory through which managers reach each other. Load binds each interface, including
 * the factory itself, so the kernel builds the factory with its IKernel constructor. Each property
 * then asks that kernel for the matching singleton. Managers take the factory rather than each
 * other, so they resolve their peers only when they use them.
 */
using Alnotor.RFID.KIZ.WPF.Managers.EntityFramework;
using Alnotor.RFID.KIZ.WPF.Services;
using Ninject;
using Ninject.Modules;

namespace Alnotor.RFID.KIZ.WPF.Managers
{
    public class DatabaseManagerFactory : NinjectModule, IDatabaseManagerFactory
    {
        private readonly IKernel _kernel;

        /// <summary>
        /// Used to create the module for loading, while the factory properties rely on the kernel
        /// given to the other constructor.
        /// </summary>
        public DatabaseManagerFactory()
        {
        }

        public DatabaseManagerFactory(IKernel kernel)
        {
            // Ninject supplies its own kernel here when it builds the bound singleton factory.
            _kernel = kernel;
        }


        public override void Load()
        {
            // With singleton scope, every property below returns the same instance for the life of
            // the kernel.
            Bind<IDatabaseManagerFactory>().To<DatabaseManagerFactory>().InSingletonScope();
            Bind<IMovesManager>().To<MovesManager>().InSingletonScope();
            Bind<ISalesManager>().To<SalesManager>().InSingletonScope();
            Bind<IRemainsManager>().To<RemainsManager>().InSingletonScope();
            Bind<IKIZManager>().To<KIZManager>().InSingletonScope();
            Bind<IDressModelManager>().To<DressModelManager>().InSingletonScope();
            Bind<IMarkingManager>().To<MarkingManager>().InSingletonScope();
            Bind<IDressModelTemplateManager>().To<DressModelTemplateManager>().InSingletonScope();
            Bind<IStoreManager>().To<StoreManager>().InSingletonScope();

            Bind<IDatabase>().To<Services.Database>().InSingletonScope();
        }

        public IDatabase Database
        {
            // Resolved through the kernel on each get with no caching here, and the singleton
            // binding makes each call return the same object.
            get { return _kernel.Get<IDatabase>(); }
        }

        public IRemainsManager RemainsManager
        {
            get { return _kernel.Get<IRemainsManager>(); }
        }

        public IDressModelManager DressModelManager
        {
            get { return _kernel.Get<IDressModelManager>(); }
        }

        public IKIZManager KIZManager
        {
            get { return _kernel.Get<IKIZManager>(); }
        }

        public IMarkingManager MarkingManager
        {
            get { return _kernel.Get<IMarkingManager>(); }
        }

        public ISalesManager SalesManager
        {
            get { return _kernel.Get<ISalesManager>(); }
        }

        public IDressModelTemplateManager DressModelTemplateManager
        {
            get { return _kernel.Get<IDressModelTemplateManager>(); }
        }

        public IStoreManager StoreManager
        {
            get { return _kernel.Get<IStoreManager>(); }
        }

        public IMovesManager MovesManager
        {
            get { return _kernel.Get<IMovesManager>(); }
        }
    }
}
