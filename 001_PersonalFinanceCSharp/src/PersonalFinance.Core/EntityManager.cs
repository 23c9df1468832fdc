/*
 * Base class for managers: it holds a repository context and lazily creates a provider of the
 * given type bound to that context. Initialize must run before Provider is first read, because the
 * provider takes whatever context is set at that moment.
 */
using PersonalFinance.DataRepository;

namespace PersonalFinance.Core
{
    public abstract class EntityManager<T, TProvider> : IEntityManager where T : class, new() where TProvider : class, IEntityProvider, new()
    {
        public virtual void Initialize(RepositoryContext context = null)
        {
            if(context == null)
            {
                context = new RepositoryContext();
            }

            this.mContext = context;
        }

        public static T New()
        {
            // Returns a fresh instance of the concrete manager type without calling Initialize.
            return new T();
        }

        private RepositoryContext mContext = null;
        protected RepositoryContext Context
        {
            get
            {
                return this.mContext;
            }
        }
        private TProvider mProvider = null;
        protected TProvider Provider
        {
            get
            {
                if(this.mProvider == null)
                {
                    this.mProvider = new TProvider();
                    this.mProvider.Initialize(this.Context);
                }

                return this.mProvider;
            }
        }
    }
}
