using System.Web.Mvc;

using PersonalFinance.Core;

namespace PersonalFinance.Controllers
{
    /// <summary>
    /// Base of the screens for signed-in users: the manager of the request and the user's context.
    /// </summary>
    [Authorize]
    public abstract class AbstractAuthController<T> : Controller where T : class, IEntityManager, new()
    {
        private const string RedirectBackKey = "AutoRedirectBack";

        private UserContext mUserContext;

        protected AbstractAuthController()
        {
            this.Manager = new T();
            this.Manager.Initialize();
        }

        protected T Manager { get; private set; }

        protected UserContext UserContext
        {
            get
            {
                return this.mUserContext ?? (this.mUserContext = UserContext.Create(this.User));
            }
        }

        /// <summary>
        /// Remembers the screen to return to once an account has been saved.
        /// </summary>
        protected void StoreAutoRedirectBackInfo(string action, string controller)
        {
            this.Session[RedirectBackKey] = new[] { action, controller };
        }

        /// <summary>
        /// Returns to the remembered screen, else to the given action of this controller.
        /// </summary>
        protected ActionResult AutoRedirectBack(string action)
        {
            string[] back = this.Session[RedirectBackKey] as string[];
            this.Session.Remove(RedirectBackKey);
            return back == null ? this.RedirectToAction(action) : this.RedirectToAction(back[0], back[1]);
        }
    }
}
