using System;
using System.Collections.Generic;
using System.Linq;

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
        /// <summary>
        /// A transaction as the screens show it: an amount without sign, its type, and the names of its tags among the given ones.
        /// </summary>
        public static TransactionViewModel GetViewModel(Transaction transaction, IEnumerable<TagViewModel> tags)
        {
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
