/*
 * Builds the data for a personal finance dashboard. Index gathers the user's tags and accounts,
 * adds a pseudo-tag for untagged items and fills a default request covering the last 30 days; it
 * redirects to the account page when the user has no accounts. Content parses that request, which
 * holds semicolon-separated ids and dates in Constants.DateFormat, and fetches the matching
 * transactions from Manager. It splits them into incomes and outcomes and passes them to three
 * Prepare methods. Each Prepare method writes DataTables and totals into the shared
 * DashboardContentViewModel; all amounts are int sums.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Mvc;

using PersonalFinance.Core;
using PersonalFinance.DataRepository;
using PersonalFinance.Models;

namespace PersonalFinance.Controllers
{

    /// <summary>
    /// Manager and UserContext are inherited from the base controller, which is parameterised with
    /// TransactionManager.
    /// </summary>
    public class HomeController : AbstractAuthController<TransactionManager>
    {
        /// <summary>
        /// Holds a tag name with the summed absolute spending for it, so PrepareTagsGraphData can
        /// sort before filling its tables.
        /// </summary>
        private class TagAmount
        {
            public string Tag { get; set; }
            public int Amount { get; set; }
        }

        /// <summary>
        /// Net change of one account on one exact DateTime; PrepareAccountBalanceGraphData collects
        /// these for all accounts and groups them by date.
        /// </summary>
        private class AccountBalanceChange
        {
            public DateTime Date { get; set; }
            public int AccountId { get; set; }
            public int Amount { get; set; }
        }

        public ActionResult Index()
        {
            DashboardViewModel model = new DashboardViewModel();
            model.Tags = EntityManager<TagManager, TagProvider>
                .New()
                .GetTags(UserContext)
                .Select(x => new TagViewModel
                    { Name = x.TagName, ID = x.TagID }
                )
                .ToList();
            // The ID -1 marks "no tag"; when Content finds -1 in the Tags list it sets showNoTag.
            model.Tags.Add(new TagViewModel() { Name = Constants.TagNameNoTag, ID = -1 });
            model.Accounts = EntityManager<AccountManager, AccountProvider>
                .New()
                .GetAccounts(UserContext)
                .Select(x=>new AccountViewModel
                {
                    Name = x.AccountName,
                    ID = x.AccountID,
                    CurrentBalance = x.AccountCurrentBalance
                });

            // Accounts is a deferred Select, so both Count() here and the string.Join below
            // enumerate the projection again.
            if (model.Accounts.Count() == 0)
            {
                // Stores Home/Index as the return target before sending the user off to create an
                // account.
                StoreAutoRedirectBackInfo("Index", "Home");
                return RedirectToAction("Index", "Account");
            }


            // The default request selects every account and every tag, including -1, from today
            // minus 30 days through today.
            model.Content = new DashboardContentRequestModel
            {
                Accounts = string.Join(";", model.Accounts.Select(x => x.ID)),
                Tags = string.Join(";", model.Tags.Select(x => x.ID)),
                EndDate = DateTime.Now.Date.ToString(Constants.DateFormat),
                StartDate = DateTime.Now.Date.AddDays(-30).ToString(Constants.DateFormat)
            };

            return View(model);
        }

        public ActionResult Content(DashboardContentRequestModel request)
        {
            List<Tag> userTags = EntityManager<TagManager, TagProvider>.New().GetTags(UserContext).ToList();
            // Each filter stays null when its request field is empty and is passed to
            // GetTransactions as null.
            DateTime? from = null;
            DateTime? to = null;
            bool? showNoTag = null;
            IEnumerable<Tag> tags = null;
            List<Account> accounts = null;

            if (!string.IsNullOrEmpty(request.StartDate))
            {
                from = DateTime.ParseExact(request.StartDate, Constants.DateFormat,
                    System.Globalization.CultureInfo.InvariantCulture).Date;
            }
            if (!string.IsNullOrEmpty(request.EndDate))
            {
                // The end date becomes exclusive: an EndDate of day D yields midnight of D+1, and
                // the balance code later keeps only TransactionDate < to.
                to = DateTime.ParseExact(request.EndDate, Constants.DateFormat,
                    System.Globalization.CultureInfo.InvariantCulture).Date.AddDays(1);
            }
            if (!string.IsNullOrEmpty(request.Tags))
            {
                string[] stringTags = request.Tags.Split(';');
                // int.Parse throws on any empty or non-numeric piece, such as one left by a
                // trailing ';'. The sequence is deferred, so it is parsed again on each Contains.
                IEnumerable<int> ids = stringTags.Select(x => int.Parse(x));

                // Only ids that belong to the user's own tags survive. -1 matches no real tag and
                // only sets showNoTag.
                tags = userTags.Where(x => ids.Contains(x.TagID));
                showNoTag = ids.Contains(-1);
            }

            if (!string.IsNullOrEmpty(request.Accounts))
            {
                string[] stringAccounts = request.Accounts.Split(';');
                IEnumerable<int> ids = stringAccounts.Select(x => int.Parse(x));

                // Only the user's own accounts whose ids appear in the request are kept.
                accounts = EntityManager<AccountManager, AccountProvider>
                    .New()
                    .GetAccounts(UserContext)
                    .Where(x => ids.Contains(x.AccountID))
                    .ToList();
            }

            List<Transaction> filteredTransactions = Manager.GetTransactions(UserContext, from, to,
                accounts, tags, showNoTag).ToList();

            DashboardContentViewModel model = new DashboardContentViewModel();
            var userTagViews = userTags.Select(x => new TagViewModel()
            {
                Name = x.TagName,
                ID = x.TagID
            }).ToList();
            // This projection is deferred, so GetViewModel runs once for the Incomes filter and
            // again for the Outcomes filter.
            var transactions = filteredTransactions.Select(x => TransactionController.GetViewModel(x, userTagViews));
            model.Incomes = transactions.Where(x => x.Type == TransactionTypeViewEnum.Income).ToList();
            model.Outcomes = transactions.Where(x => x.Type == TransactionTypeViewEnum.Outcome).ToList();

            // When the request names no accounts, every account of the user is drawn in the
            // balance graph.
            PrepareAccountBalanceGraphData(model, accounts
                ?? EntityManager<AccountManager, AccountProvider>.New().GetAccounts(UserContext).ToList(), from, to);
            PrepareTagsGraphData(model, filteredTransactions, userTags);

            PrepareIncomeOutcomeGraphData(model, filteredTransactions, from, to);

            return View(model);
        }

        private void PrepareAccountBalanceGraphData(DashboardContentViewModel model, List<Account> accounts,
            DateTime? from, DateTime? to)
        {
            // The first table holds one row per date with a balance column per account. The second
            // holds one row per account with its initial balance, final balance and difference.
            DataTable tableInitialFinalBalance = new DataTable();
            DataTable tableAccountBalance = new DataTable();
            // The total column and total row appear only when there are at least two accounts.
            bool showTotal = accounts.Count > 1;

            tableInitialFinalBalance.Columns.Add(new DataColumn("Den", typeof(DateTime)));
            foreach (Account account in accounts)
            {
                tableInitialFinalBalance.Columns.Add(new DataColumn(account.AccountName, typeof(int)));
            }

            if (showTotal)
            {
                tableInitialFinalBalance.Columns.Add(new DataColumn("Celkem", typeof(int)));
            }

            tableAccountBalance.Columns.AddRange(new[]
            {
                new DataColumn("Account", typeof(string)),
                new DataColumn("Initial", typeof(int)),
                new DataColumn("Final", typeof(int)),
                new DataColumn("Diff", typeof(int))
            });

            List<AccountBalanceChange> balances = new List<AccountBalanceChange>();

            Dictionary<int, int> accountBalances = new Dictionary<int, int>(); //<accountId,sum>
            Dictionary<int, int> accountBalancesOriginal = new Dictionary<int, int>(); //<accountId,sum>

            foreach (Account account in accounts)
            {
                // The starting balance is the initial balance plus every transaction dated before
                // from. With no from, it is just the initial balance.
                int accountBalance = account.AccountInitialBalance;
                var queryable = account.Transactions.AsQueryable();
                if (to.HasValue)
                {
                    queryable = queryable.Where(x => x.TransactionDate < to);
                }
                if (from.HasValue)
                {
                    accountBalance += queryable
                        .Where(x => x.TransactionDate < from.Value)
                        .Sum(x => x.TransactionAmount);
                    queryable = queryable.Where(x => x.TransactionDate >= from.Value);
                }

                var transactions = queryable.ToList();
                // Groups on the full TransactionDate value, time included, not only the calendar
                // day.
                List<AccountBalanceChange> resultCollection = transactions
                    .GroupBy(x => x.TransactionDate)
                    .Select(x => new AccountBalanceChange
                    {
                        AccountId = account.AccountID,
                        Date = x.Key,
                        Amount = x.Sum(t => t.TransactionAmount)
                    })
                    .ToList();

                // Example: initial 1000, transactions before from totalling -200, in-range
                // transactions totalling +50. This gives start 800, final 850 and Diff 50.
                int accountBalanceOriginal = accountBalance + transactions.Sum(x => x.TransactionAmount);

                // Zero-change entries at from and to give each account a point at both ends of the
                // range. Note that to is the day after EndDate.
                if (from.HasValue && !resultCollection.Any(x => x.Date == from.Value))
                {
                    resultCollection.Add(new AccountBalanceChange()
                    {
                        AccountId = account.AccountID, Date = from.Value, Amount = 0
                    });
                }

                if (to.HasValue && !resultCollection.Any(x => x.Date == to.Value))
                {
                    resultCollection.Add(new AccountBalanceChange()
                    {
                        AccountId = account.AccountID, Date = to.Value, Amount = 0
                    });
                }

                balances.AddRange(resultCollection);

                // accountBalances begins at the starting balance and is overwritten below with the
                // running balance for each date.
                accountBalances[account.AccountID] = accountBalance;
                accountBalancesOriginal[account.AccountID] = accountBalanceOriginal;

                tableAccountBalance.Rows.Add(account.AccountName, accountBalance, accountBalanceOriginal,
                    accountBalanceOriginal - accountBalance);
            }

            if (showTotal)
            {
                int initialAll = accountBalances.Sum(x => x.Value);
                int finalAll = accountBalancesOriginal.Sum(x => x.Value);
                tableAccountBalance.Rows.Add("Celkem", initialAll, finalAll, finalAll - initialAll);
            }

            // Walks the dates in ascending order. An account with no change on a date keeps its
            // previous balance, so each row shows every account's cumulative balance.
            foreach (var grouped in balances.GroupBy(x => x.Date).OrderBy(x => x.Key))
            {
                // The row layout is date, one balance per account in list order, and then the
                // optional total.
                var row = new object[accounts.Count + (showTotal ? 2 : 1)];
                row[0] = grouped.Key;

                int allSum = 0;
                for (int i = 0; i < accounts.Count; i++)
                {
                    Account account = accounts[i];
                    int currentBalance = accountBalances[account.AccountID];
                    var change = grouped.FirstOrDefault(x => x.AccountId == account.AccountID);
                    if (change != null)
                    {
                        currentBalance += change.Amount;
                    }

                    row[i + 1] = currentBalance;
                    accountBalances[account.AccountID] = currentBalance;
                    allSum += currentBalance;
                }

                if (showTotal)
                {
                    row[accounts.Count + 1] = allSum;
                }

                tableInitialFinalBalance.Rows.Add(row);
            }

            model.GraphAccountsBalance = tableInitialFinalBalance;
            model.TableAccountsBalance = tableAccountBalance;
        }

        private void PrepareIncomeOutcomeGraphData(DashboardContentViewModel model, List<Transaction> transactions,
            DateTime? from, DateTime? to)
        {
            // With no transactions, IncomesOutcomesStats stays unset on the model.
            if (transactions.Count == 0)
            {
                return;
            }

            DataTable table = new DataTable();

            table.Columns.AddRange(new[]
            {
                new DataColumn("Den", typeof(DateTime)),
                new DataColumn("Příjmy", typeof(int)),
                new DataColumn("Výdaje", typeof(int)),
                new DataColumn("Bilance", typeof(int))
            });
            int incomes = 0;
            int outcomes = 0;

            // Groups by calendar day, unlike the balance graph, which groups by the exact
            // DateTime.
            var transToDay = transactions
                .GroupBy(x => x.TransactionDate.Date)
                .OrderBy(x => x.Key);

            // from was truncated with .Date, so it can equal a day key. to is midnight after
            // EndDate, so its zero row falls one day past the requested end unless a group has
            // that key.
            if (from.HasValue && !transToDay.Any(x => x.Key == from.Value))
            {
                table.Rows.Add(from, 0, 0, 0);
            }
            foreach (var day in transToDay)
            {
                // Zero amounts fall in neither group. Example: a day with +500, -120 and -30 gives
                // Příjmy 500, Výdaje 150 and Bilance 350.
                var inc = day.Where(x => x.TransactionAmount > 0);
                var outc = day.Where(x => x.TransactionAmount < 0);

                int incSum = inc.Any() ? inc.Sum(x => x.TransactionAmount) : 0;
                int outSum = outc.Any() ? outc.Sum(x => Math.Abs(x.TransactionAmount)) : 0;

                incomes += incSum;
                outcomes += outSum;

                table.Rows.Add(day.Key, incSum, outSum, incSum - outSum);
            }

            if (to.HasValue && !transToDay.Any(x => x.Key == to.Value))
            {
                table.Rows.Add(to, 0, 0, 0);
            }

            model.IncomesOutcomesStats = new IncomesOutcomesStats()
            {
                GraphIncomesOutcomes = table,
                Incomes = incomes,
                Outcomes = outcomes,
                Balance = incomes - outcomes
            };
        }

        private void PrepareTagsGraphData(DashboardContentViewModel model, IEnumerable<Transaction> transactions,
            IEnumerable<Tag> userTags)
        {
            // Only negative amounts count as spending. Without any, neither tag table is set on
            // the model.
            List<Transaction> filteredSpends = transactions.Where(x => x.TransactionAmount < 0).ToList();
            if (filteredSpends.Count() == 0)
            {
                return;
            }

            DataTable tabletags = new DataTable();
            DataTable tableCategoryTags = new DataTable();
            tabletags.Columns.Add(new DataColumn("Štítek", typeof(string)));
            tabletags.Columns.Add(new DataColumn("Výdaje", typeof(int)));
            tableCategoryTags.Columns.Add(new DataColumn("Štítek", typeof(string)));
            tableCategoryTags.Columns.Add(new DataColumn("Výdaje", typeof(int)));

            List<TagAmount> tags = new List<TagAmount>();
            List<TagAmount> categoryTags = new List<TagAmount>();

            foreach (var tag in userTags)
            {
                // A transaction carrying several tags is counted in each tag's total, so the tag
                // totals can exceed the total spending.
                var tranForTag = filteredSpends.Where(x => x.TransactionTags.Any(t => t.TagID == tag.TagID));
                if (tranForTag.Any())
                {
                    int sum = tranForTag.Sum(x => Math.Abs(x.TransactionAmount));
                    if (sum > 0)
                    {
                        tags.Add(new TagAmount() {Tag = tag.TagName, Amount = sum});
                    }
                }
            }

            // Transactions without a category tag id are skipped here. Each group's name is looked
            // up with First, which throws InvalidOperationException if the id is not among
            // userTags.
            foreach (var tagTrans in filteredSpends.Where(x => x.TransactionCategoryTagID.HasValue).GroupBy(x => x.TransactionCategoryTagID))
            {
                if (tagTrans.Any())
                {
                    int sum = tagTrans.Sum(x => Math.Abs(x.TransactionAmount));
                    if (sum > 0)
                    {
                        categoryTags.Add(new TagAmount() { Tag = userTags.First(x => x.TagID == tagTrans.Key).TagName, Amount = sum });
                    }
                }
            }
            // The untagged total is based only on TransactionTags being empty. The same TagAmount
            // instance is added to both lists.
            var noTags = filteredSpends.Where(x => !x.TransactionTags.Any());
            if (noTags.Any())
            {
                int sumNoTag = noTags.Sum(x => Math.Abs(x.TransactionAmount));
                if (sumNoTag > 0)
                {
                    var noTag = new TagAmount() { Tag = Constants.TagNameNoTag, Amount = sumNoTag };
                    tags.Add(noTag);
                    categoryTags.Add(noTag);
                }
            }

            // Sorting by descending amount puts the largest spending first in each table.
            tags = tags.OrderByDescending(x => x.Amount).ToList();
            foreach (var tag in tags)
            {
                tabletags.Rows.Add(tag.Tag, tag.Amount);
            }

            categoryTags = categoryTags.OrderByDescending(x => x.Amount).ToList();
            foreach (var tag in categoryTags)
            {
                tableCategoryTags.Rows.Add(tag.Tag, tag.Amount);
            }


            model.GraphDataTags = tabletags;
            model.GraphDataCategoryTags = tableCategoryTags;
        }
    }
}
