/*
 * Contract for a manager whose Initialize call takes an optional repository context.
 */
using PersonalFinance.DataRepository;

namespace PersonalFinance.Core
{
    public interface IEntityManager
    {
        void Initialize(RepositoryContext context = null);
    }
}
