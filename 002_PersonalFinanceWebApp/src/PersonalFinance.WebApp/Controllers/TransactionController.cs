/*
 * Shows and edits the signed-in user's transactions, keeping their direction in the sign of the
 * amount: positive for income, negative for outcome. The edit screens get the user's tags and
 * accounts from separate managers built for each call. The shared GetViewModel turns a stored
 * transaction into the unsigned amount, type and tag names the views use. On save, the date is
 * parsed strictly, the comma-separated tag names are cleaned, and for an existing transaction the
 * manager also receives the previous amount.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.Mvc;

using PersonalFinance.Core;
using PersonalFinance.DataRepository;
using PersonalFinance.Models;

namespace PersonalFinance.Controllers
{
    /// <summary>
    /// The user's transactions.
    /// </summary>
    public class TransactionController : AbstractAuthController<TransactionManager>
    {
        public ActionResult Index()
        {
            // Fetched once and passed to every row, so the whole page needs only one tag query.
            List<TagViewModel> tags = this.GetUserTags();
            return View(Manager.GetTransactions(UserContext).ToList().Select(x => GetViewModel(x, tags)).ToList());
        }

        public ActionResult Create()
        {
            return View("Edit", this.FillLists(new TransactionEditModel { Date = DateTime.Today.ToString(Constants.DateFormat) }));
        }

        public ActionResult Edit(int id)
        {
            Transaction transaction = Manager.GetTransaction(UserContext, id);
            if (transaction == null)
            {
                return HttpNotFound();
            }
            // Going through the view model gives the form the unsigned amount, the type and the
            // tag names already worked out.
            TransactionViewModel view = GetViewModel(transaction, this.GetUserTags());
            return View(this.FillLists(new TransactionEditModel
            {
                ID = view.ID,
                Description = view.Description,
                AccountID = view.AccountID,
                Date = view.Date,
                Amount = view.Amount,
                Type = view.Type,
                TagNames = string.Join(", ", view.Tags)
            }));
        }

        [HttpPost]
        public ActionResult Edit(TransactionEditModel model)
        {
            DateTime date = DateTime.MinValue;
            // The date is only parsed when the rest of the model is valid. Spaces are removed
            // first, so a date typed with spaces after the dots still parses. The pattern needs a
            // two-digit day, a two-digit month and a four-digit year.
            if (ModelState.IsValid && !DateTime.TryParseExact(model.Date.Replace(" ", ""), "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                ModelState.AddModelError("Date", "Špatný formát data.");
            }
            if (!ModelState.IsValid)
            {
                return View(this.FillLists(model));
            }
            Transaction transaction = model.ID > 0 ? Manager.GetTransaction(UserContext, model.ID) : new Transaction();
            if (transaction == null)
            {
                return HttpNotFound();
            }
            // Only an existing transaction has an old amount to pass; a new one passes null.
            int? oldAmount = model.ID > 0 ? transaction.TransactionAmount : (int?)null;
            transaction.AccountID = model.AccountID.Value;
            transaction.TransactionDate = date;
            transaction.TransactionDescription = model.Description;
            // The amount is entered unsigned: 250 as Outcome is stored as -250, and as Income as
            // 250.
            transaction.TransactionAmount = model.Type == TransactionTypeViewEnum.Income ? model.Amount.Value : -model.Amount.Value;
            // Splits on commas, trims, and drops empty names and duplicates, so " food, , food
            // ,rent" becomes "food" and "rent". Distinct is case-sensitive, so "Food" and "food"
            // both stay.
            IEnumerable<string> tags = (model.TagNames ?? "").Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).Distinct().ToList();
            Manager.UpdateOrInsertTransaction(UserContext, transaction, tags, oldAmount);
            return RedirectToAction("Index");
        }

        [HttpPost]
        public ActionResult Delete(int id)
        {
            Manager.DeleteTransaction(UserContext, id);
            return RedirectToAction("Index");
        }

        private List<TagViewModel> GetUserTags()
        {
            // The tags come from a TagManager obtained through EntityManager.New(), not from the
            // controller's own TransactionManager.
            return EntityManager<TagManager, TagProvider>.New().GetTags(UserContext).ToList()
                .Select(x => new TagViewModel { ID = x.TagID, Name = x.TagName }).ToList();
        }

        private TransactionEditModel FillLists(TransactionEditModel model)
        {
            // Called both on the first render and after a failed post, so the tag and account
            // lists are filled either way.
            model.UsersTags = this.GetUserTags();
            model.UserAccounts = EntityManager<AccountManager, AccountProvider>.New().GetAccounts(UserContext).ToList()
                .Select(x => new AccountViewModel { ID = x.AccountID, Name = x.AccountName }).ToList();
            return model;
        }

        /// <summary>
        /// A transaction as the screens show it: an amount without sign, its type, and the names of its tags among the given ones.
        /// </summary>
        public static TransactionViewModel GetViewModel(Transaction transaction, IEnumerable<TagViewModel> tags)
        {
            // Reads transaction.Account.AccountName, which throws if Account is null. An amount of
            // -250 becomes Amount 250 with type Outcome, and 0 counts as Income. Tag names keep
            // the order of the given list, and only tags whose ID appears in TransactionTags are
            // included.
            return new TransactionViewModel
            {
                ID = transaction.TransactionID,
                Description = transaction.TransactionDescription,
                AccountID = transaction.AccountID,
                AccountName = transaction.Account.AccountName,
                Date = transaction.TransactionDate.ToString(Constants.DateFormat),
                Amount = Math.Abs(transaction.TransactionAmount),
                Type = transaction.TransactionAmount >= 0 ? TransactionTypeViewEnum.Income : TransactionTypeViewEnum.Outcome,
                Tags = tags.Where(t => transaction.TransactionTags.Any(x => x.TagID == t.ID)).Select(t => t.Name).ToList()
            };
        }
    }
}
