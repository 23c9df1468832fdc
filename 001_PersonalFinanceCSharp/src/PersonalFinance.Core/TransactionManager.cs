/*
 * Lists, saves and deletes a user's transactions, keeps each account's current balance in step
 * with transaction amounts, and links transactions to tags by name. Initialize shares one
 * repository context with the transaction-tag provider and with the account and tag managers, and
 * it must run before any other method. Saving resolves the account, rewrites the tag links, stores
 * the transaction and then adjusts the balance by the change in amount.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using PersonalFinance.DataRepository;

namespace PersonalFinance.Core
{
    public class TransactionManager : EntityManager<TransactionManager, TransactionProvider>
    {
        protected TransactionTagProvider TransactionTagProvider;
        protected AccountManager AccountManager;
        protected TagManager TagManager;

        public override void Initialize(RepositoryContext context = null)
        {
            base.Initialize(context);

            this.TransactionTagProvider = new TransactionTagProvider();
            this.TransactionTagProvider.Initialize(this.Context);

            this.AccountManager = new AccountManager();
            this.AccountManager.Initialize(this.Context);

            this.TagManager = new TagManager();
            this.TagManager.Initialize(this.Context);
        }
        public IQueryable<Transaction> GetTransactions(
            UserContext user,
            DateTime? from = null,
            DateTime? to = null,
            IEnumerable<Account> accounts = null,
            IEnumerable<Tag> tags = null,
            bool? uncategorized = null)
        {
            // A null or empty account list means all of the user's accounts.
            if (accounts == null || accounts.Any() == false)
                accounts = this.AccountManager.GetAccounts(user);

            var accountIDs = accounts.ToList().Select(a => a.AccountID);

            var trans = this.Provider.GetEntities().Where(t => accountIDs.Contains(t.AccountID));

            if (from.HasValue)
                trans = trans.Where(x => x.TransactionDate >= from.Value);

            // The date range is half-open: from is inclusive and to is exclusive.
            if (to.HasValue)
                trans = trans.Where(x => x.TransactionDate < to.Value);

            if (tags != null && tags.Any())
            {
                var ids = tags.ToList().Select(x => x.TagID);

                // Loads the rows into memory, then runs one tag-link query per transaction. It
                // keeps transactions linked to any of the given tags, plus untagged ones when
                // uncategorized is true; for example, tags {Food} with uncategorized true keeps
                // both Food-tagged and untagged rows.
                trans = trans.ToList().Where(x =>
                    this.TransactionTagProvider.GetEntities().Any(t =>
                        (t.TransactionID == x.TransactionID)
                        && ids.Contains(t.TagID))
                    || (uncategorized.HasValue && uncategorized.Value
                        && this.TransactionTagProvider.GetEntities().Any(t =>
                            t.TransactionID == x.TransactionID) == false)).AsQueryable();
            }
            else if (uncategorized.HasValue && uncategorized.Value)
            {
                trans = trans.ToList().Where(x =>
                    TransactionTagProvider.GetEntities().Any(t =>
                        t.TransactionID == x.TransactionID) == false).AsQueryable();
            }

            return trans.OrderByDescending(x => x.TransactionDate);
        }

        public Transaction UpdateOrInsertTransaction(UserContext user, Transaction tran, IEnumerable<string> tags, int? oldAmount = null)
        {
            Account account = this.AccountManager.GetAccount(user, tran.AccountID);
            // If the user does not own the account, nothing is saved and the transaction comes
            // back unchanged.
            if (account == null) return tran;

            int difference = tran.TransactionAmount;
            if (oldAmount.HasValue)
                difference = tran.TransactionAmount - oldAmount.Value;

            this.ProcessTags(user, tran, tags);

            tran.TransactionTypeEnum = TransactionTypeEnum.Normal;
            this.Provider.UpdateOrInsertEntity(tran);

            if (difference != 0)
            {
                account.AccountCurrentBalance += difference;
                this.AccountManager.UpdateOrInsertAccount(user, account);
            }

            return tran;
        }

        public Transaction GetTransaction(UserContext user, int id)
        {
            return this.GetTransactions(user).FirstOrDefault(x => x.TransactionID == id);
        }

        public void DeleteTransaction(UserContext user, int id)
        {
            // Read without the user filter so the account and amount are known before the row is
            // removed.
            Transaction tran = this.Provider.GetEntity(x => x.TransactionID == id);
            Account account = this.AccountManager.GetAccount(user, tran.AccountID);
            int amount = tran.TransactionAmount;

            this.Provider.DeleteEntity(this.GetTransaction(user, id));

            if (account != null && amount != 0)
            {
                // Reverses the transaction's effect: deleting an amount of 300 lowers the balance
                // by 300.
                account.AccountCurrentBalance -= amount;
                this.AccountManager.UpdateOrInsertAccount(user, account);
            }
        }

        private void ProcessTags(UserContext user, Transaction tran, IEnumerable<string> tags)
        {
            if (tran.TransactionTags.Count > 0)
            {
                // A link is removed when its tag name is not in the new list after the same quote
                // replacement; a null list removes every link.
                var toDelete = tran.TransactionTags.Where(x => tags == null || tags.Select(t => t.Replace('\'', '"')).Contains(x.Tag.TagName) == false).ToList();

                foreach (var tagToDelete in toDelete)
                {
                    this.TransactionTagProvider.DeleteEntity(tagToDelete);
                }
            }

            // The category tag becomes the first tag in the list, or stays null when no tags are
            // given.
            tran.TransactionCategoryTagID = null;

            if (tags == null) return;

            bool first = false;

            foreach (var t in tags)
            {
                var tag = this.TagManager.GetTag(user, t);
                // Names with no matching tag are created as new tags for this user.
                if (tag == null)
                {
                    tag = new Tag() { TagName = t };
                    this.TagManager.UpdateOrInsertTag(user, tag);
                }

                if (first == false)
                {
                    tran.TransactionCategoryTagID = tag.TagID;
                    first = true;
                }

                // A link is added only if this tag is not already linked, so repeated or kept tags
                // are not duplicated. Example: existing {Food, Rent} with the new list Food, Fun
                // removes Rent, keeps Food, adds Fun and sets the category to Food.
                if (tran.TransactionTags.FirstOrDefault(x => x.TagID == tag.TagID) == null)
                    tran.TransactionTags.Add(new TransactionTag() { TagID = tag.TagID });
            }
        }
    }
}
