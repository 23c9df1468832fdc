/*
 * Lists, creates, edits and deletes the signed-in user's bank accounts, with every call going
 * through the inherited AccountManager and the user's context. Create and Edit share the Edit
 * view. A posted ID above zero reloads the stored account, and a missing one gives 404; any other
 * ID builds a new Account. After a save, AutoRedirectBack returns to the screen that
 * StoreAutoRedirectBackInfo remembered, if there is one, and otherwise to Index.
 */
using System.Linq;
using System.Web.Mvc;

using PersonalFinance.Core;
using PersonalFinance.DataRepository;
using PersonalFinance.Models;

namespace PersonalFinance.Controllers
{
    /// <summary>
    /// The user's bank accounts.
    /// </summary>
    public class AccountController : AbstractAuthController<AccountManager>
    {
        public ActionResult Index()
        {
            // ToList runs the query first, so the mapping to view models happens in memory.
            return View(Manager.GetAccounts(UserContext).ToList().Select(x => new AccountViewModel
            {
                ID = x.AccountID,
                Name = x.AccountName,
                InitialBalance = x.AccountInitialBalance,
                CurrentBalance = x.AccountCurrentBalance
            }));
        }

        public ActionResult Create()
        {
            return View("Edit", new AccountEditModel());
        }

        public ActionResult Edit(int id)
        {
            Account account = Manager.GetAccount(UserContext, id);
            if (account == null)
            {
                return HttpNotFound();
            }
            return View(new AccountEditModel { ID = account.AccountID, Name = account.AccountName, InitialBalance = account.AccountInitialBalance });
        }

        [HttpPost]
        public ActionResult Edit(AccountEditModel model)
        {
            if (!ModelState.IsValid)
            {
                return View(model);
            }
            // Existing accounts are fetched with the user's context; a null result falls through
            // to the 404 below.
            Account account = model.ID > 0 ? Manager.GetAccount(UserContext, model.ID) : new Account();
            if (account == null)
            {
                return HttpNotFound();
            }
            // The current balance moves by as much as the initial one.
            account.AccountCurrentBalance += model.InitialBalance.Value - account.AccountInitialBalance;
            // This must follow the adjustment above, which reads the old initial balance. For
            // example, initial 1000 and current 1500, edited to initial 1200, gives current 1700.
            account.AccountInitialBalance = model.InitialBalance.Value;
            account.AccountName = model.Name;
            Manager.UpdateOrInsertAccount(UserContext, account);
            return AutoRedirectBack("Index");
        }

        [HttpPost]
        public ActionResult Delete(int id)
        {
            Manager.DeleteAccount(UserContext, id);
            return RedirectToAction("Index");
        }
    }
}
