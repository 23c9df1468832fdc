/*
 * Tests the Core and DataRepository layer behind the web app against the PFModel database: sign-up
 * and sign-in through AuthenticationService, and the account, tag and transaction managers.
 * DatabaseTest deletes that database once, before the first test of any derived class, and never
 * resets it afterwards. Tests therefore share the data, and each one creates users with unique
 * names and asserts only on that user's rows. Many checks read through a newly constructed
 * manager, so they see what was stored rather than objects an earlier manager holds. A second user
 * checks that one user cannot see another's rows.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Security.Principal;

using PersonalFinance.Core;
using PersonalFinance.DataRepository;
using Xunit;

namespace PersonalFinance.Tests
{
    public abstract class DatabaseTest
    {
        /// <summary>
        /// A static constructor runs once per process, before the first instance of any derived
        /// test class is created or the first static helper is called.
        /// </summary>
        static DatabaseTest()
        {
            // Drops data left from an earlier run; from then on all tests in the run share
            // whatever they write.
            Database.Delete("name=PFModel");
        }

        // A new user, signed up through AuthenticationService, as the program knows it.
        protected static UserContext NewUser()
        {
            // The "N" format gives 32 hex digits without hyphens, so every call makes a name no
            // other test has taken. A taken name would be refused, as the registration test shows.
            string name = "user" + Guid.NewGuid().ToString("N");
            Assert.True(new AuthenticationService().RegisterUser(name, "heslo123").Succeeded);
            // Built from an identity carrying only the name, just as a controller builds it from
            // the request's user.
            return UserContext.Create(new GenericIdentity(name));
        }

        protected static Account NewAccount(UserContext user, string name, int balance)
        {
            // Initial and current balance start equal, as for an account with no transactions yet.
            return new AccountManager().UpdateOrInsertAccount(user, new Account { AccountName = name, AccountInitialBalance = balance, AccountCurrentBalance = balance });
        }
    }

    public class AuthenticationServiceTests : DatabaseTest
    {
        [Fact]
        public void RegisterSignInAndChangePassword()
        {
            var service = new AuthenticationService();
            string name = "user" + Guid.NewGuid().ToString("N");

            Assert.True(service.RegisterUser(name, "heslo123").Succeeded);
            // Registering the same name again fails with a single message and leaves the first
            // registration in place.
            var taken = service.RegisterUser(name, "jine123");
            Assert.False(taken.Succeeded);
            Assert.Equal(new[] { "Zvolte jiné jméno." }, taken.Errors);

            var identity = service.GetUserIdentity(name, "heslo123", "Forms");
            Assert.Equal(name, identity.Name);
            // A wrong password gives null rather than an identity or an exception.
            Assert.Null(service.GetUserIdentity(name, "spatne", "Forms"));
            Assert.Equal(name, UserContext.Create(identity).UserName);

            // ChangeUserPassword returns false when the current password is wrong; after a
            // successful change only the new password signs in.
            Assert.False(service.ChangeUserPassword(name, "spatne", "nove123"));
            Assert.True(service.ChangeUserPassword(name, "heslo123", "nove123"));
            Assert.NotNull(service.GetUserIdentity(name, "nove123", "Forms"));
            Assert.Null(service.GetUserIdentity(name, "heslo123", "Forms"));
        }
    }

    public class AccountManagerTests : DatabaseTest
    {
        [Fact]
        public void CreateUpdateListAndDelete()
        {
            var user = NewUser();
            var other = NewUser();
            var manager = new AccountManager();
            manager.Initialize();

            var savings = manager.UpdateOrInsertAccount(user, new Account { AccountName = "Spořicí", AccountInitialBalance = 100, AccountCurrentBalance = 100 });
            manager.UpdateOrInsertAccount(user, new Account { AccountName = "Běžný" });
            manager.UpdateOrInsertAccount(other, new Account { AccountName = "Cizí" });
            savings.AccountName = "Aspořicí";
            // The entity already has an id from the insert above, so this call updates it: the
            // listing shows two names for this user, not three.
            manager.UpdateOrInsertAccount(user, savings);

            var fresh = new AccountManager();
            Assert.Equal(new[] { "Aspořicí", "Běžný" }, fresh.GetAccounts(user).Select(x => x.AccountName).ToArray());
            Assert.Equal(100, fresh.GetAccount(user, savings.AccountID).AccountCurrentBalance);
            Assert.Equal(savings.AccountID, fresh.GetAccount(user, "Aspořicí").AccountID);
            // Asking by id with another user's context gives null, not the account.
            Assert.Null(fresh.GetAccount(other, savings.AccountID));

            fresh.DeleteAccount(user, savings.AccountID);
            Assert.Equal(new[] { "Běžný" }, new AccountManager().GetAccounts(user).Select(x => x.AccountName).ToArray());
        }
    }

    public class TagManagerTests : DatabaseTest
    {
        [Fact]
        public void CreateRenameListAndDelete()
        {
            var user = NewUser();
            var other = NewUser();
            var manager = new TagManager();

            var food = manager.UpdateOrInsertTag(user, new Tag { TagName = "jídlo" });
            manager.UpdateOrInsertTag(user, new Tag { TagName = "auto" });
            manager.UpdateOrInsertTag(other, new Tag { TagName = "cizí" });
            // The new name contains single quotes.
            food.TagName = "mámino 'jídlo'";
            manager.UpdateOrInsertTag(user, food);

            var fresh = new TagManager();
            // The listing has "auto" before the renamed tag even though that tag was created
            // first, so tags come in name order. The single quotes come back as double quotes:
            // mámino 'jídlo' is stored as mámino "jídlo".
            Assert.Equal(new[] { "auto", "mámino \"jídlo\"" }, fresh.GetTags(user).Select(x => x.TagName).ToArray());
            // Lookup by name must use the stored form with double quotes.
            Assert.Equal(food.TagID, fresh.GetTag(user, "mámino \"jídlo\"").TagID);
            Assert.Null(fresh.GetTag(other, food.TagID));

            fresh.DeleteTag(user, food.TagID);
            Assert.Equal(new[] { "auto" }, new TagManager().GetTags(user).Select(x => x.TagName).ToArray());
        }
    }

    public class TransactionManagerTests : DatabaseTest
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own user and sees only
        /// its own accounts and transactions.
        /// </summary>
        private readonly UserContext user = NewUser();

        /// <summary>
        /// Initialize is called right after construction, the same order AbstractAuthController
        /// uses for its managers.
        /// </summary>
        private TransactionManager NewManager()
        {
            var manager = new TransactionManager();
            manager.Initialize();
            return manager;
        }

        private int Balance(Account account)
        {
            // A new AccountManager reads the balance as stored, not as cached by the transaction
            // manager.
            return new AccountManager().GetAccount(this.user, account.AccountID).AccountCurrentBalance;
        }

        private int[] Amounts(IQueryable<Transaction> transactions)
        {
            return transactions.Select(x => x.TransactionAmount).ToArray();
        }

        [Fact]
        public void InsertUpdateAndDelete()
        {
            var account = NewAccount(this.user, "Běžný", 1000);
            var manager = this.NewManager();

            // An amount of -300 on a balance of 1000 leaves 700. Missing tags are created for the
            // user, and the first tag in the list becomes the category tag, as the next lines
            // check.
            var tran = manager.UpdateOrInsertTransaction(this.user, new Transaction { AccountID = account.AccountID, TransactionAmount = -300, TransactionDate = DateTime.Today }, new[] { "jídlo", "obchod" });
            Assert.Equal(700, this.Balance(account));
            Assert.Equal(new[] { "jídlo", "obchod" }, new TagManager().GetTags(this.user).Select(x => x.TagName).ToArray());

            var stored = this.NewManager().GetTransaction(this.user, tran.TransactionID);
            Assert.Equal(TransactionTypeEnum.Normal, stored.TransactionTypeEnum);
            Assert.Equal("jídlo", stored.Tag.TagName);

            var edit = this.NewManager();
            stored = edit.GetTransaction(this.user, tran.TransactionID);
            stored.TransactionAmount = -500;
            // The last argument is the amount the transaction had before the edit. The balance
            // moves by the difference: 700 + (-500) - (-300) = 500.
            edit.UpdateOrInsertTransaction(this.user, stored, new[] { "obchod", "u 'Nováků'" }, -300);
            Assert.Equal(500, this.Balance(account));
            edit = this.NewManager();
            stored = edit.GetTransaction(this.user, tran.TransactionID);
            // The link ids are noted so the next save can be checked for keeping the existing link
            // rows.
            int[] links = stored.TransactionTags.Select(x => x.TransactionTagID).OrderBy(x => x).ToArray();
            // The same tags and an unchanged amount (previous -500, now -500) must leave the
            // balance at 500 and must keep the existing TransactionTag rows rather than recreating
            // them.
            edit.UpdateOrInsertTransaction(this.user, stored, new[] { "obchod", "u 'Nováků'" }, -500);
            stored = this.NewManager().GetTransaction(this.user, tran.TransactionID);
            Assert.Equal(links, stored.TransactionTags.Select(x => x.TransactionTagID).OrderBy(x => x).ToArray());
            // The category follows the first tag of the new list. Quotes in tag names are
            // converted here too, and the dropped tag still exists, so the user has 3 tags.
            Assert.Equal("obchod", stored.Tag.TagName);
            Assert.Equal(new[] { "obchod", "u \"Nováků\"" }, stored.TransactionTags.Select(x => x.Tag.TagName).OrderBy(x => x).ToArray());
            Assert.Equal(3, new TagManager().GetTags(this.user).Count());

            this.NewManager().DeleteTransaction(this.user, tran.TransactionID);
            // Deleting the transaction gives its amount back, so the balance returns to 1000.
            Assert.Equal(1000, this.Balance(account));
            Assert.Empty(this.NewManager().GetTransactions(this.user));
        }

        [Fact]
        public void FiltersByDatesAccountsAndTags()
        {
            var first = NewAccount(this.user, "A", 1000);
            var second = NewAccount(this.user, "B", 1000);
            var manager = this.NewManager();
            var day = new DateTime(2020, 5, 10);
            manager.UpdateOrInsertTransaction(this.user, new Transaction { AccountID = first.AccountID, TransactionAmount = 1, TransactionDate = day }, new[] { "x" });
            // Null tags are allowed and leave the transaction without any tag, which the
            // uncategorized filter below picks up.
            manager.UpdateOrInsertTransaction(this.user, new Transaction { AccountID = first.AccountID, TransactionAmount = 2, TransactionDate = day.AddDays(1) }, null);
            manager.UpdateOrInsertTransaction(this.user, new Transaction { AccountID = second.AccountID, TransactionAmount = 3, TransactionDate = day.AddDays(2) }, new[] { "y" });

            var fresh = this.NewManager();
            var tags = new TagManager().GetTags(this.user).ToList();
            // With no filter the newest transaction comes first.
            Assert.Equal(new[] { 3, 2, 1 }, this.Amounts(fresh.GetTransactions(this.user)));
            // The range from the second day to the third returns only the second day's
            // transaction. The start is inclusive and the end exclusive: the transaction dated
            // exactly at the end, midnight of the third day, is left out.
            Assert.Equal(new[] { 2 }, this.Amounts(fresh.GetTransactions(this.user, day.AddDays(1), day.AddDays(2))));
            Assert.Equal(new[] { 3 }, this.Amounts(fresh.GetTransactions(this.user, accounts: new[] { second })));
            Assert.Equal(new[] { 3 }, this.Amounts(fresh.GetTransactions(this.user, tags: tags.Where(x => x.TagName == "y"))));
            Assert.Equal(new[] { 2 }, this.Amounts(fresh.GetTransactions(this.user, uncategorized: true)));
            // The tag filter and uncategorized combine as a union: the tagged transaction and the
            // untagged one are both returned.
            Assert.Equal(new[] { 2, 1 }, this.Amounts(fresh.GetTransactions(this.user, tags: tags.Where(x => x.TagName == "x"), uncategorized: true)));
        }

        [Fact]
        public void DeletingTagOrAccountKeepsDataConsistent()
        {
            var account = NewAccount(this.user, "A", 1000);
            var tran = this.NewManager().UpdateOrInsertTransaction(this.user, new Transaction { AccountID = account.AccountID, TransactionAmount = 5, TransactionDate = DateTime.Today }, new[] { "x" });

            var tagManager = new TagManager();
            tagManager.DeleteTag(this.user, tagManager.GetTag(this.user, "x").TagID);
            var stored = this.NewManager().GetTransaction(this.user, tran.TransactionID);
            // Deleting a tag clears the category id and removes its links from transactions that
            // used it.
            Assert.Null(stored.TransactionCategoryTagID);
            Assert.Empty(stored.TransactionTags);

            new AccountManager().DeleteAccount(this.user, account.AccountID);
            // After the account is deleted, a filter on it returns nothing.
            Assert.Empty(this.NewManager().GetTransactions(this.user, accounts: new[] { account }));
        }
    }
}
