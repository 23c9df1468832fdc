/*
 * Each instance creates its own PFModel DbContext and a fresh random Guid.
 */
namespace PersonalFinance.DataRepository
{
    using System.Data.Entity;
    using System;

    public class RepositoryContext
    {
        internal DbContext DbContext = new PFModel();
        internal Guid Guid = Guid.NewGuid();
    }
}
