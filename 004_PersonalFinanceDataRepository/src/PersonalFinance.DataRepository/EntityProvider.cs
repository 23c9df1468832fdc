/*
 * Generic Entity Framework data access for one entity type. Initialize must run first: it fixes
 * the RepositoryContext and picks the DbSet the query methods read from. Each write method saves
 * at once. Providers given the same RepositoryContext share one DbContext, and disposing any of
 * them disposes that shared context.
 */
namespace PersonalFinance.DataRepository
{
    using System;
    using System.Data.Entity;
    using System.Linq;
    using System.Linq.Expressions;

    public interface IEntityProvider
    {
        void Initialize(RepositoryContext context = null);
    }

    /// <summary>
    /// Identity must return the key column, where a value above zero marks a row that is already
    /// stored.
    /// </summary>
    public interface IEntity
    {
        int Identity { get; }
    }

    public abstract class EntityProvider<T> : IDisposable, IEntityProvider where T : class, IEntity
    {
        /// <summary>
        /// Gets or sets the repository context.
        /// </summary>
        /// <value>The repository context.</value>
        private RepositoryContext Context { get; set; }

        protected DbSet<T> Data;
        
        /// <summary>
        /// Gets the DbContext.
        /// </summary>
        /// <value>The DbContext.</value>
        protected DbContext DbContext { get { return Context.DbContext; } }

        public virtual void Initialize(RepositoryContext context = null)
        {
            Context = context;

            // With no context passed in, the provider makes its own RepositoryContext and so gets
            // a separate DbContext.
            if (Context == null)
            {
                Context = new RepositoryContext();
            }
            Data = DbContext.Set<T>();

        }

        #region IDisposable

        public void Dispose()
        {
            DbContext.Dispose();
        }

        #endregion

        #region CRUD

        public virtual IQueryable<T> GetEntities()
        {
            return Data.AsQueryable();
        }

        public virtual T GetEntity(Expression<Func<T, bool>> where)
        {
            return Data.FirstOrDefault(where);
        }

        public virtual T UpdateOrInsertEntity(T entity)
        {
            // Example: Identity 5 goes to UpdateEntity, while 0 or a negative value goes to
            // InsertEntity.
            if (entity.Identity > 0)
            {
                return UpdateEntity(entity);
            }

            return InsertEntity(entity);
        }

        public virtual T UpdateEntity(T entity)
        {
            var entry = Data.Find(entity.Identity);

            // Copies the incoming object's scalar values onto the tracked row, so only differing
            // columns are saved; navigation properties are not copied.
            DbContext.Entry(entry).CurrentValues.SetValues(entity);

            DbContext.SaveChanges();

            // Returns the caller's object, not the tracked row that was loaded by Find.
            return entity;
        }

        public virtual T InsertEntity(T entity)
        {
            DbContext.Entry(entity).State = System.Data.Entity.EntityState.Added;
            DbContext.SaveChanges();
            return entity;
        }

        public virtual void DeleteEntity(T entity)
        {
            // Marks the entity for deletion and saves at once.
            DbContext.Entry(entity).State = System.Data.Entity.EntityState.Deleted;
            DbContext.SaveChanges();
        }

        #endregion
    }
}
