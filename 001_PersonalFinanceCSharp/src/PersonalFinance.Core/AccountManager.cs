/*
 * Reads, saves and deletes a user's accounts through the shared provider, scoping every lookup to
 * that user's own accounts, so an ID or name belonging to another user yields null.
 */
using System.Linq;

using PersonalFinance.DataRepository;

namespace PersonalFinance.Core
{
    public class AccountManager : EntityManager<AccountManager, AccountProvider>
    {
        public IQueryable<Account> GetAccounts(UserContext user)
        {
            // Filters by the caller's user ID and sorts by account name; both GetAccount overloads
            // build on this query.
            return this.Provider.GetEntities().Where(x => x.UserID == user.Id).OrderBy(x => x.AccountName);
        }

        public Account UpdateOrInsertAccount(UserContext user, Account account)
        {
            // Stamps the owner before saving, overriding whatever UserID the caller set.
            account.UserID = user.Id;
            this.Provider.UpdateOrInsertEntity(account);

            return account;
        }

        public Account GetAccount(UserContext user, string name)
        {
            return this.GetAccounts(user).FirstOrDefault(x => x.AccountName == name);
        }

        public Account GetAccount(UserContext user, int id)
        {
            return this.GetAccounts(user).FirstOrDefault(x => x.AccountID == id);
        }

        public void DeleteAccount(UserContext user, int id)
        {
            Account account = this.GetAccount(user, id);

            this.Provider.DeleteEntity(account);
        }
    }
}
