using System;
using System.Collections.Generic;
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
            private readonly FakeSession session = new FakeSession();

            public override IPrincipal User { get; set; }

            public override HttpSessionStateBase Session { get { return session; } }

            public override System.Collections.IDictionary Items { get; } = new System.Collections.Hashtable();
        }

        private class FakeSession : HttpSessionStateBase
        {
            private readonly Dictionary<string, object> items = new Dictionary<string, object>();

            public override object this[string name]
            {
                get { return items.ContainsKey(name) ? items[name] : null; }
                set { items[name] = value; }
            }

            public override void Remove(string name)
            {
                items.Remove(name);
            }
        }

        private static FakeHttpContext SignedIn(UserContext user)
        {
            return new FakeHttpContext { User = new GenericPrincipal(new GenericIdentity(user.UserName, "Forms"), null) };
        }

        private static T Controller<T>(HttpContextBase context) where T : Controller, new()
        {
            var controller = new T();
            controller.ControllerContext = new ControllerContext(context, new RouteData(), controller);
            return controller;
        }

        // Posts a form: MVC's validation of the model, then the action.
        private static ActionResult Post<T>(HttpContextBase context, object model, Func<T, ActionResult> action) where T : Controller, new()
        {
            T controller = Controller<T>(context);
            var metadata = ModelMetadataProviders.Current.GetMetadataForType(() => model, model.GetType());
            foreach (var result in ModelValidator.GetModelValidator(metadata, controller.ControllerContext).Validate(null))
            {
                controller.ModelState.AddModelError(result.MemberName, result.Message);
            }
            return action(controller);
        }

        private static string[] Errors(ActionResult result)
        {
            return ((ViewResult)result).ViewData.ModelState.Values.SelectMany(x => x.Errors).Select(x => x.ErrorMessage).ToArray();
        }

        private static void AssertRedirect(string action, string controller, ActionResult result)
        {
            var values = ((RedirectToRouteResult)result).RouteValues;
            Assert.Equal(action + " " + controller, values["action"] + " " + values["controller"]);
        }

        [Fact]
        public void ScreensNeedSignIn()
        {
            foreach (Type type in new[] { typeof(HomeController), typeof(AccountController), typeof(TagController) })
            {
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
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1/", ""), new HttpResponse(TextWriter.Null));
            var anonymous = new FakeHttpContext();
            string name = "user" + Guid.NewGuid().ToString("N");

            var register = new LoginViewModel { UserName = name, Password = "heslo123" };
            AssertRedirect("Index", "Home", Post<UserController>(anonymous, register, c => c.Register(register)));
            Assert.Equal(name, FormsAuthentication.Decrypt(HttpContext.Current.Response.Cookies[FormsAuthentication.FormsCookieName].Value).Name);
            var taken = new LoginViewModel { UserName = name, Password = "jine1234" };
            Assert.Equal(new[] { "Zvolte jiné jméno." }, Errors(Post<UserController>(anonymous, taken, c => c.Register(taken))));
            AssertRedirect("Login", null, Controller<UserController>(anonymous).LogOff());

            var wrong = new LoginViewModel { UserName = name, Password = "spatne" };
            Assert.Equal(new[] { "Neplatné jméno nebo heslo." }, Errors(Post<UserController>(anonymous, wrong, c => c.Login(wrong))));
            var right = new LoginViewModel { UserName = name, Password = "heslo123" };
            AssertRedirect("Index", "Home", Post<UserController>(anonymous, right, c => c.Login(right)));

            FakeHttpContext signedIn = SignedIn(UserContext.Create(new GenericIdentity(name)));
            var badCurrent = new ManageUserViewModel { OldPassword = "spatne", NewPassword = "noveheslo", ConfirmPassword = "noveheslo" };
            Assert.Equal(new[] { "Aktuální heslo není správné." }, Errors(Post<UserController>(signedIn, badCurrent, c => c.Manage(badCurrent))));
            var good = new ManageUserViewModel { OldPassword = "heslo123", NewPassword = "noveheslo", ConfirmPassword = "noveheslo" };
            AssertRedirect("Index", "Home", Post<UserController>(signedIn, good, c => c.Manage(good)));
            Assert.NotNull(new AuthenticationService().GetUserIdentity(name, "noveheslo", "Forms"));
        }

        [Fact]
        public void AccountsCreateEditAndDelete()
        {
            UserContext user = NewUser();
            FakeHttpContext context = SignedIn(user);
            UserContext other = NewUser();
            var foreign = new AccountEditModel { Name = "Cizí", InitialBalance = 1 };
            AssertRedirect("Index", null, Post<AccountController>(SignedIn(other), foreign, c => c.Edit(foreign)));

            foreach (var model in new[] { new AccountEditModel { Name = "Běžný", InitialBalance = 1000 }, new AccountEditModel { Name = "Spořicí", InitialBalance = 50 } })
            {
                AssertRedirect("Index", null, Post<AccountController>(context, model, c => c.Edit(model)));
            }
            var accounts = (IEnumerable<AccountViewModel>)((ViewResult)Controller<AccountController>(context).Index()).Model;
            Assert.Equal(new[] { "Běžný 1000 1000", "Spořicí 50 50" }, accounts.Select(x => x.Name + " " + x.InitialBalance + " " + x.CurrentBalance));

            // A spend of 300 moves the current balance; a new initial balance moves it by the same difference.
            AccountViewModel current = accounts.First();
            var transactions = new TransactionManager();
            transactions.Initialize();
            transactions.UpdateOrInsertTransaction(user, new Transaction { AccountID = current.ID, TransactionAmount = -300, TransactionDate = DateTime.Today }, null);
            var edit = (AccountEditModel)((ViewResult)Controller<AccountController>(context).Edit(current.ID)).Model;
            edit.InitialBalance = 1500;
            Post<AccountController>(context, edit, c => c.Edit(edit));
            Controller<AccountController>(context).Delete(accounts.Last().ID);

            accounts = (IEnumerable<AccountViewModel>)((ViewResult)Controller<AccountController>(context).Index()).Model;
            Assert.Equal(new[] { "Běžný 1500 1200" }, accounts.Select(x => x.Name + " " + x.InitialBalance + " " + x.CurrentBalance));
            Assert.Equal(new[] { "The Název účtu field is required." }, Errors(Post<AccountController>(context, new AccountEditModel { InitialBalance = 1 }, c => c.Edit(new AccountEditModel { InitialBalance = 1 }))));
        }

        [Fact]
        public void TagsCreateRenameAndDelete()
        {
            FakeHttpContext context = SignedIn(NewUser());
            var tag = new TagViewModel { Name = "Jídlo" };
            AssertRedirect("Index", null, Post<TagController>(context, tag, c => c.Edit(tag)));
            var empty = new TagViewModel { Name = "" };
            Assert.Equal(new[] { "The Název štítku field is required." }, Errors(Post<TagController>(context, empty, c => c.Edit(empty))));

            tag = ((IEnumerable<TagViewModel>)((ViewResult)Controller<TagController>(context).Index()).Model).Single();
            tag.Name = "Potraviny";
            Post<TagController>(context, tag, c => c.Edit(tag));
            Assert.Equal("Potraviny", ((TagViewModel)((ViewResult)Controller<TagController>(context).Edit(tag.ID)).Model).Name);
            Controller<TagController>(context).Delete(tag.ID);
            Assert.Empty((IEnumerable<TagViewModel>)((ViewResult)Controller<TagController>(context).Index()).Model);
        }

        [Fact]
        public void DashboardWaitsForTheFirstAccount()
        {
            UserContext user = NewUser();
            FakeHttpContext context = SignedIn(user);
            Tag tag = new TagManager().UpdateOrInsertTag(user, new Tag { TagName = "Jídlo" });

            AssertRedirect("Index", "Account", Controller<HomeController>(context).Index());
            var account = new AccountEditModel { Name = "Běžný", InitialBalance = 0 };
            AssertRedirect("Index", "Home", Post<AccountController>(context, account, c => c.Edit(account)));

            var dashboard = (DashboardViewModel)((ViewResult)Controller<HomeController>(context).Index()).Model;
            Assert.Equal(new AccountManager().GetAccount(user, "Běžný").AccountID.ToString(), dashboard.Content.Accounts);
            Assert.Equal(tag.TagID + ";-1", dashboard.Content.Tags);
            Assert.Equal(DateTime.Today.AddDays(-30).ToString("dd. MM. yyyy") + " " + DateTime.Today.ToString("dd. MM. yyyy"),
                dashboard.Content.StartDate + " " + dashboard.Content.EndDate);
        }

        [Fact]
        public void TransactionViewModelHasTypeUnsignedAmountAndTagNames()
        {
            var tags = new List<TagViewModel> { new TagViewModel { ID = 1, Name = "Jídlo" }, new TagViewModel { ID = 2, Name = "Auto" } };
            var account = new Account { AccountName = "Běžný" };
            var spend = new Transaction { TransactionAmount = -120, TransactionDate = new DateTime(2026, 3, 5), Account = account };
            spend.TransactionTags.Add(new TransactionTag { TagID = 2 });

            TransactionViewModel view = TransactionController.GetViewModel(spend, tags);
            Assert.Equal(new object[] { TransactionTypeViewEnum.Outcome, 120, "05. 03. 2026", "Běžný" }, new object[] { view.Type, view.Amount, view.Date, view.AccountName });
            Assert.Equal(new[] { "Auto" }, view.Tags);
            Assert.Equal(TransactionTypeViewEnum.Income, TransactionController.GetViewModel(new Transaction { Account = account }, tags).Type);
        }
    }
}
