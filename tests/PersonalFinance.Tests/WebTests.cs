/*
 * Calls the web app's controllers the way MVC would, without a web server. Each request gets a new
 * controller bound to a FakeHttpContext that supplies only the principal, a dictionary-backed
 * session and an Items table. Post runs MVC's model validation into ModelState before calling the
 * action, so actions see invalid input as they would after binding. Tests then look at
 * RedirectToRouteResult route values, or at ViewResult models and their ModelState errors, and
 * check balances through AccountManager in the shared PFModel database. Reusing one context across
 * calls shares the session between requests.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Security;

using PersonalFinance.Controllers;
using PersonalFinance.Core;
using PersonalFinance.DataRepository;
using PersonalFinance.Models;
using Xunit;

namespace PersonalFinance.Tests
{
    // The web app's controllers, called as MVC calls them: a new controller a request, the model validated first.
    public class WebTests : DatabaseTest
    {
        // What the host gives a request: the signed-in user and the session.
        private class FakeHttpContext : HttpContextBase
        {
            /// <summary>
            /// One session per context, so state stored in one request, such as where to return
            /// after saving an account, is seen by later controllers built on the same context.
            /// </summary>
            private readonly FakeSession session = new FakeSession();

            /// <summary>
            /// Settable so that tests can pass a signed-in principal; it is left null for the
            /// anonymous context used to register and sign in.
            /// </summary>
            public override IPrincipal User { get; set; }

            public override HttpSessionStateBase Session { get { return session; } }

            /// <summary>
            /// HttpContextBase members that are not overridden throw NotImplementedException, so
            /// only User, Session and Items work on this fake.
            /// </summary>
            public override System.Collections.IDictionary Items { get; } = new System.Collections.Hashtable();
        }

        private class FakeSession : HttpSessionStateBase
        {
            private readonly Dictionary<string, object> items = new Dictionary<string, object>();

            public override object this[string name]
            {
                // A missing key gives null, as the real session does, so AutoRedirectBack falls
                // back to its own action when nothing was stored.
                get { return items.ContainsKey(name) ? items[name] : null; }
                set { items[name] = value; }
            }

            public override void Remove(string name)
            {
                // Removing a key that is not there does nothing, so clearing the redirect info
                // twice is harmless.
                items.Remove(name);
            }
        }

        private static FakeHttpContext SignedIn(UserContext user)
        {
            // GenericIdentity counts as authenticated when its name is not empty; the roles array
            // is null, so the principal has no roles.
            return new FakeHttpContext { User = new GenericPrincipal(new GenericIdentity(user.UserName, "Forms"), null) };
        }

        private static T Controller<T>(HttpContextBase context) where T : Controller, new()
        {
            var controller = new T();
            // The route data is empty, so RedirectToAction without a controller name leaves the
            // "controller" route value unset. That is why many redirects are asserted with a null
            // controller.
            controller.ControllerContext = new ControllerContext(context, new RouteData(), controller);
            return controller;
        }

        // Posts a form: MVC's validation of the model, then the action.
        private static ActionResult Post<T>(HttpContextBase context, object model, Func<T, ActionResult> action) where T : Controller, new()
        {
            T controller = Controller<T>(context);
            // Metadata is built from the model instance, and Validate(null) runs its
            // data-annotation and model-level validators. Each failure is added under its member
            // name, which is how the real model binder fills ModelState before an action runs.
            var metadata = ModelMetadataProviders.Current.GetMetadataForType(() => model, model.GetType());
            foreach (var result in ModelValidator.GetModelValidator(metadata, controller.ControllerContext).Validate(null))
            {
                controller.ModelState.AddModelError(result.MemberName, result.Message);
            }
            return action(controller);
        }

        private static string[] Errors(ActionResult result)
        {
            // The cast to ViewResult also checks that the action showed the form again rather than
            // redirecting; a redirect throws InvalidCastException here.
            return ((ViewResult)result).ViewData.ModelState.Values.SelectMany(x => x.Errors).Select(x => x.ErrorMessage).ToArray();
        }

        private static void AssertRedirect(string action, string controller, ActionResult result)
        {
            var values = ((RedirectToRouteResult)result).RouteValues;
            // Action and controller are compared as one string, so a failure shows both; a missing
            // controller prints as empty.
            Assert.Equal(action + " " + controller, values["action"] + " " + values["controller"]);
        }

        // Saves a transaction through the form: a negative amount is an outcome.
        private static ActionResult SaveTransaction(HttpContextBase context, int? accountID, int amount, string date, string tags)
        {
            // The form holds an unsigned amount and a type. For example, -300 becomes Amount 300
            // with Outcome, while 2000, or 0, becomes Income.
            var model = new TransactionEditModel { AccountID = accountID, Amount = Math.Abs(amount), Type = amount < 0 ? TransactionTypeViewEnum.Outcome : TransactionTypeViewEnum.Income, Date = date, TagNames = tags };
            return Post<TransactionController>(context, model, c => c.Edit(model));
        }

        private static string Balances(UserContext user)
        {
            // Balances are listed in GetAccounts order, separated by spaces; ToList runs the query
            // before the values are formatted.
            return string.Join(" ", new AccountManager().GetAccounts(user).ToList().Select(x => x.AccountCurrentBalance));
        }

        private static string[] Rows(DataTable table)
        {
            // Each row becomes its cell values joined by spaces, so tables can be compared as
            // string arrays.
            return table.Rows.Cast<DataRow>().Select(x => string.Join(" ", x.ItemArray)).ToArray();
        }

        [Fact]
        public void ScreensNeedSignIn()
        {
            // For each controller, the Authorize filters found on its class, including inherited
            // ones, are run against an anonymous principal. A controller with no such filter
            // leaves Result null and fails the assertion.
            foreach (Type type in new[] { typeof(HomeController), typeof(AccountController), typeof(TagController), typeof(TransactionController) })
            {
                // An empty name makes GenericIdentity unauthenticated.
                var anonymous = new FakeHttpContext { User = new GenericPrincipal(new GenericIdentity(""), null) };
                var context = new AuthorizationContext(new ControllerContext(anonymous, new RouteData(), (Controller)Activator.CreateInstance(type)),
                    new ReflectedActionDescriptor(type.GetMethod("Index"), "Index", new ReflectedControllerDescriptor(type)));
                foreach (AuthorizeAttribute filter in type.GetCustomAttributes(typeof(AuthorizeAttribute), true))
                {
                    filter.OnAuthorization(context);
                }
                Assert.IsType<HttpUnauthorizedResult>(context.Result);
            }
        }

        [Fact]
        public void RegisterLogOffLogInAndChangePassword()
        {
            // FormsAuthentication needs HttpContext.Current and the application path to write its
            // cookie. These lines give it a minimal request and a response whose body is
            // discarded.
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1/", ""), new HttpResponse(TextWriter.Null));
            var anonymous = new FakeHttpContext();
            string name = "user" + Guid.NewGuid().ToString("N");

            var register = new LoginViewModel { UserName = name, Password = "heslo123" };
            AssertRedirect("Index", "Home", Post<UserController>(anonymous, register, c => c.Register(register)));
            // The sign-in cookie written during registration must decrypt to a ticket for the new
            // user.
            Assert.Equal(name, FormsAuthentication.Decrypt(HttpContext.Current.Response.Cookies[FormsAuthentication.FormsCookieName].Value).Name);
            var taken = new LoginViewModel { UserName = name, Password = "jine1234" };
            // A second registration with the same name shows the form again with one error and
            // does not sign in.
            Assert.Equal(new[] { "Zvolte jiné jméno." }, Errors(Post<UserController>(anonymous, taken, c => c.Register(taken))));
            // LogOff redirects to Login without naming a controller.
            AssertRedirect("Login", null, Controller<UserController>(anonymous).LogOff());

            var wrong = new LoginViewModel { UserName = name, Password = "spatne" };
            // A wrong password shows the login form again with one error.
            Assert.Equal(new[] { "Neplatné jméno nebo heslo." }, Errors(Post<UserController>(anonymous, wrong, c => c.Login(wrong))));
            var right = new LoginViewModel { UserName = name, Password = "heslo123" };
            AssertRedirect("Index", "Home", Post<UserController>(anonymous, right, c => c.Login(right)));

            // Password changes need a signed-in user, so a principal with the registered name is
            // built here.
            FakeHttpContext signedIn = SignedIn(UserContext.Create(new GenericIdentity(name)));
            var badCurrent = new ManageUserViewModel { OldPassword = "spatne", NewPassword = "noveheslo", ConfirmPassword = "noveheslo" };
            // A wrong current password is refused with one error, and the password stays
            // unchanged.
            Assert.Equal(new[] { "Aktuální heslo není správné." }, Errors(Post<UserController>(signedIn, badCurrent, c => c.Manage(badCurrent))));
            var good = new ManageUserViewModel { OldPassword = "heslo123", NewPassword = "noveheslo", ConfirmPassword = "noveheslo" };
            AssertRedirect("Index", "Home", Post<UserController>(signedIn, good, c => c.Manage(good)));
            // The new password must work through AuthenticationService, not only through the
            // controller.
            Assert.NotNull(new AuthenticationService().GetUserIdentity(name, "noveheslo", "Forms"));
        }

        [Fact]
        public void AccountsCreateEditAndDelete()
        {
            UserContext user = NewUser();
            FakeHttpContext context = SignedIn(user);
            UserContext other = NewUser();
            var foreign = new AccountEditModel { Name = "Cizí", InitialBalance = 1 };
            // Another user's account is saved first, so the listing below shows that Index returns
            // only the signed-in user's accounts.
            AssertRedirect("Index", null, Post<AccountController>(SignedIn(other), foreign, c => c.Edit(foreign)));

            foreach (var model in new[] { new AccountEditModel { Name = "Běžný", InitialBalance = 1000 }, new AccountEditModel { Name = "Spořicí", InitialBalance = 50 } })
            {
                AssertRedirect("Index", null, Post<AccountController>(context, model, c => c.Edit(model)));
            }
            // Index returns the accounts as a view model sequence in its ViewResult.
            var accounts = (IEnumerable<AccountViewModel>)((ViewResult)Controller<AccountController>(context).Index()).Model;
            Assert.Equal(new[] { "Běžný 1000 1000", "Spořicí 50 50" }, accounts.Select(x => x.Name + " " + x.InitialBalance + " " + x.CurrentBalance));

            // A spend of 300 moves the current balance; a new initial balance moves it by the same difference.
            AccountViewModel current = accounts.First();
            var transactions = new TransactionManager();
            transactions.Initialize();
            transactions.UpdateOrInsertTransaction(user, new Transaction { AccountID = current.ID, TransactionAmount = -300, TransactionDate = DateTime.Today }, null);
            // The GET Edit action fills the form from the stored account, including the id the
            // POST needs to update rather than insert.
            var edit = (AccountEditModel)((ViewResult)Controller<AccountController>(context).Edit(current.ID)).Model;
            // With 1000 initial and 700 current after the -300, raising the initial balance to
            // 1500 adds 500 to the current balance, giving 1200.
            edit.InitialBalance = 1500;
            Post<AccountController>(context, edit, c => c.Edit(edit));
            // Deletes the second account from the first listing, leaving only the account that was
            // edited.
            Controller<AccountController>(context).Delete(accounts.Last().ID);

            accounts = (IEnumerable<AccountViewModel>)((ViewResult)Controller<AccountController>(context).Index()).Model;
            Assert.Equal(new[] { "Běžný 1500 1200" }, accounts.Select(x => x.Name + " " + x.InitialBalance + " " + x.CurrentBalance));
            // A missing name fails the Required rule, and the message uses the field's display
            // name. Validation runs on the instance given to Post, while the action gets an equal,
            // separate instance.
            Assert.Equal(new[] { "The Název účtu field is required." }, Errors(Post<AccountController>(context, new AccountEditModel { InitialBalance = 1 }, c => c.Edit(new AccountEditModel { InitialBalance = 1 }))));
        }

        [Fact]
        public void TagsCreateRenameAndDelete()
        {
            FakeHttpContext context = SignedIn(NewUser());
            var tag = new TagViewModel { Name = "Jídlo" };
            AssertRedirect("Index", null, Post<TagController>(context, tag, c => c.Edit(tag)));
            var empty = new TagViewModel { Name = "" };
            // An empty name counts as missing and fails Required.
            Assert.Equal(new[] { "The Název štítku field is required." }, Errors(Post<TagController>(context, empty, c => c.Edit(empty))));

            // This user has just the one tag, so Single also checks that no extra tag was created.
            tag = ((IEnumerable<TagViewModel>)((ViewResult)Controller<TagController>(context).Index()).Model).Single();
            tag.Name = "Potraviny";
            Post<TagController>(context, tag, c => c.Edit(tag));
            // The GET Edit action shows the stored name, which confirms the rename.
            Assert.Equal("Potraviny", ((TagViewModel)((ViewResult)Controller<TagController>(context).Edit(tag.ID)).Model).Name);
            Controller<TagController>(context).Delete(tag.ID);
            Assert.Empty((IEnumerable<TagViewModel>)((ViewResult)Controller<TagController>(context).Index()).Model);
        }

        [Fact]
        public void DashboardWaitsForTheFirstAccount()
        {
            UserContext user = NewUser();
            FakeHttpContext context = SignedIn(user);
            // The tag is made directly through the manager, before the user has any account.
            Tag tag = new TagManager().UpdateOrInsertTag(user, new Tag { TagName = "Jídlo" });

            // With no account, Home redirects to the account list.
            AssertRedirect("Index", "Account", Controller<HomeController>(context).Index());
            var account = new AccountEditModel { Name = "Běžný", InitialBalance = 0 };
            // Saving the first account now returns to Home rather than to the account list, as
            // after the earlier saves, because Home stored where to come back to in the shared
            // session.
            AssertRedirect("Index", "Home", Post<AccountController>(context, account, c => c.Edit(account)));

            var dashboard = (DashboardViewModel)((ViewResult)Controller<HomeController>(context).Index()).Model;
            // With one account, the Accounts value is just its id. The Tags value is the tag ids
            // joined by ';' plus -1; the content test shows -1 brings in transactions with no
            // tags.
            Assert.Equal(new AccountManager().GetAccount(user, "Běžný").AccountID.ToString(), dashboard.Content.Accounts);
            Assert.Equal(tag.TagID + ";-1", dashboard.Content.Tags);
            // The default range runs from 30 days ago to today, formatted "dd. MM. yyyy".
            Assert.Equal(DateTime.Today.AddDays(-30).ToString("dd. MM. yyyy") + " " + DateTime.Today.ToString("dd. MM. yyyy"),
                dashboard.Content.StartDate + " " + dashboard.Content.EndDate);
        }

        [Fact]
        public void TransactionViewModelHasTypeUnsignedAmountAndTagNames()
        {
            var tags = new List<TagViewModel> { new TagViewModel { ID = 1, Name = "Jídlo" }, new TagViewModel { ID = 2, Name = "Auto" } };
            var account = new Account { AccountName = "Běžný" };
            // An outcome is stored as a negative amount; the view model shows a type and an
            // unsigned amount instead.
            var spend = new Transaction { TransactionAmount = -120, TransactionDate = new DateTime(2026, 3, 5), Account = account };
            spend.TransactionTags.Add(new TransactionTag { TagID = 2 });

            // GetViewModel is static and works on an unsaved transaction; tag names come from the
            // given list, matched on each link's TagID.
            TransactionViewModel view = TransactionController.GetViewModel(spend, tags);
            Assert.Equal(new object[] { TransactionTypeViewEnum.Outcome, 120, "05. 03. 2026", "Běžný" }, new object[] { view.Type, view.Amount, view.Date, view.AccountName });
            Assert.Equal(new[] { "Auto" }, view.Tags);
            // An amount of 0 counts as Income.
            Assert.Equal(TransactionTypeViewEnum.Income, TransactionController.GetViewModel(new Transaction { Account = account }, tags).Type);
        }
    
        [Fact]
        public void TransactionsCreateEditAndDeleteMoveBalances()
        {
            UserContext user = NewUser();
            FakeHttpContext context = SignedIn(user);
            int current = NewAccount(user, "Běžný", 1000).AccountID;
            int savings = NewAccount(user, "Spořicí", 500).AccountID;
            // Saving a transaction redirects to the list. In this test the balances go 1000 + 2000
            // - 300 = 2700 and 500 - 100 = 400.
            AssertRedirect("Index", null, SaveTransaction(context, current, 2000, "01. 12. 2026", "Výplata"));
            SaveTransaction(context, current, -300, "03. 12. 2026", "Jídlo, Obchod");
            // The date is accepted without spaces after the dots too.
            SaveTransaction(context, savings, -100, "04.12.2026", "Auto");
            Assert.Equal("2700 400", Balances(user));

            var list = (IEnumerable<TransactionViewModel>)((ViewResult)Controller<TransactionController>(context).Index()).Model;
            var edit = (TransactionEditModel)((ViewResult)Controller<TransactionController>(context).Edit(list.Single(x => x.Amount == 300).ID)).Model;
            // The edit form shows the type, the tags joined by ", ", the date and all 4 of the
            // user's tags to choose from.
            Assert.Equal("Outcome Jídlo, Obchod 03. 12. 2026 4", edit.Type + " " + edit.TagNames + " " + edit.Date + " " + edit.UsersTags.Count());
            edit.Amount = 500;
            edit.TagNames = "Obchod, Drogerie";
            // The amount changes from 300 to 500, so the balance goes 2700 - 200 = 2500.
            Post<TransactionController>(context, edit, c => c.Edit(edit));
            Assert.Equal("2500 400", Balances(user));
            // Deleting the 100 spend from the second account gives it back: 400 + 100 = 500.
            Controller<TransactionController>(context).Delete(list.Single(x => x.Amount == 100).ID);
            Assert.Equal("2500 500", Balances(user));

            list = (IEnumerable<TransactionViewModel>)((ViewResult)Controller<TransactionController>(context).Index()).Model;
            // The list shows the newest first and each transaction's tags in name order, whatever
            // order they were typed in.
            Assert.Equal(new[] { "Běžný Outcome 500 Drogerie;Obchod", "Běžný Income 2000 Výplata" }, list.Select(x => x.AccountName + " " + x.Type + " " + x.Amount + " " + string.Join(";", x.Tags)));
        }

        [Fact]
        public void TransactionFormRefusesMissingAccountBadDateAndNegativeAmount()
        {
            UserContext user = NewUser();
            FakeHttpContext context = SignedIn(user);
            int account = NewAccount(user, "Běžný", 1000).AccountID;
            // A missing account is reported as its own error, with no other message.
            Assert.Equal(new[] { "Vyberte účet." }, Errors(SaveTransaction(context, null, 10, "01. 12. 2026", null)));
            Assert.Equal(new[] { "Špatný formát data." }, Errors(SaveTransaction(context, account, 10, "2026-12-01", null)));
            // A well-formed day that does not exist is refused with the same message as a wrong
            // format.
            Assert.Equal(new[] { "Špatný formát data." }, Errors(SaveTransaction(context, account, 10, "31. 02. 2026", null)));
            var negative = new TransactionEditModel { AccountID = account, Amount = -10, Date = "01. 12. 2026" };
            ActionResult result = Post<TransactionController>(context, negative, c => c.Edit(negative));
            Assert.Equal(new[] { "Částka musí být kladná." }, Errors(result));
            // The refused form is shown again with the user's accounts filled in, and the balance
            // is unchanged, so nothing was saved.
            Assert.Single(((TransactionEditModel)((ViewResult)result).Model).UserAccounts);
            Assert.Equal("1000", Balances(user));
        }

        [Fact]
        public void DashboardContentShowsTheChosenTransactionsAndTheirSums()
        {
            UserContext user = NewUser();
            FakeHttpContext context = SignedIn(user);
            int current = NewAccount(user, "Běžný", 10000).AccountID;
            int savings = NewAccount(user, "Spořicí", 5000).AccountID;
            SaveTransaction(context, current, -100, "20. 11. 2026", "Auto");
            SaveTransaction(context, current, 20000, "01. 12. 2026", "Výplata");
            SaveTransaction(context, current, -1800, "03. 12. 2026", "Obchod, Drogerie");
            SaveTransaction(context, savings, -300, "04. 12. 2026", "Auto");
            SaveTransaction(context, current, -200, "06. 12. 2026", "");
            var tags = new TagManager().GetTags(user).ToList();

            // The range covers the second to the tenth day of the month, with both accounts and
            // the tag Obchod plus -1.
            var request = new DashboardContentRequestModel { StartDate = "02. 12. 2026", EndDate = "10. 12. 2026", Accounts = current + ";" + savings, Tags = tags.Single(x => x.TagName == "Obchod").TagID + ";-1" };
            var model = (DashboardContentViewModel)((ViewResult)Controller<HomeController>(context).Content(request)).Model;
            // The 20000 income falls before the range, so none is listed. Outcomes are 200
            // (untagged) and 1800 (Obchod), newest first; the Auto spends are left out by the tag
            // filter and, in one case, by the range.
            Assert.Empty(model.Incomes);
            Assert.Equal(new int?[] { 200, 1800 }, model.Outcomes.Select(x => x.Amount));
            // Rows are account, balance at range start, balance at range end, and change. The
            // current account goes 10000 - 100 + 20000 = 29900, then 29900 - 1800 - 200 = 27900.
            // The second account's 300 spend counts here although its tag was not chosen, so
            // balances ignore the tag filter.
            Assert.Equal(new[] { "Běžný 29900 27900 -2000", "Spořicí 5000 4700 -300", "Celkem 34900 32600 -2300" }, Rows(model.TableAccountsBalance));
            // The last graph row holds the end balances of each account and their total, after the
            // first cell.
            Assert.Equal("27900 4700 32600", string.Join(" ", model.GraphAccountsBalance.Rows.Cast<DataRow>().Last().ItemArray.Skip(1)));
            // The 1800 transaction also appears under Drogerie, which was not chosen, because it
            // carries that tag too. The by-category graph counts only its first tag.
            Assert.Equal(new[] { "Drogerie 1800", "Obchod 1800", "Bez štítku 200" }, Rows(model.GraphDataTags));
            Assert.Equal(new[] { "Obchod 1800", "Bez štítku 200" }, Rows(model.GraphDataCategoryTags));
            // Outcomes are summed as a positive amount, and the balance is incomes minus outcomes:
            // 0 - 2000 = -2000.
            Assert.Equal("0 2000 -2000", model.IncomesOutcomesStats.Incomes + " " + model.IncomesOutcomesStats.Outcomes + " " + model.IncomesOutcomesStats.Balance);

            // The range now starts in the previous month, with the current account only and the
            // tags Auto and Výplata, without -1, so untagged spends are left out.
            request = new DashboardContentRequestModel { StartDate = "01. 11. 2026", EndDate = "10. 12. 2026", Accounts = current.ToString(), Tags = string.Join(";", tags.Where(x => x.TagName == "Auto" || x.TagName == "Výplata").Select(x => x.TagID)) };
            model = (DashboardContentViewModel)((ViewResult)Controller<HomeController>(context).Content(request)).Model;
            Assert.Equal("20000 | 100", string.Join(" ", model.Incomes.Select(x => x.Amount)) + " | " + string.Join(" ", model.Outcomes.Select(x => x.Amount)));
            // The range starts before any transaction, so the start balance is the initial 10000.
            // The end balance of 27900 counts all four of this account's transactions, including
            // those the tag filter hides.
            Assert.Equal(new[] { "Běžný 10000 27900 17900" }, Rows(model.TableAccountsBalance));
        }
    }
}
