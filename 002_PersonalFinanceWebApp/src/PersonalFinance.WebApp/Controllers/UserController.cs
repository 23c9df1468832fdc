/*
 * Handles sign-in, registration, sign-out and password change with forms authentication.
 * Credentials are checked or stored through AuthenticationService, and on success an
 * authentication cookie is issued for the user name. Login and Register share the Login view and
 * LoginViewModel, so registration errors also show on that view. Manage requires a signed-in user
 * and identifies it by the name in the current identity.
 */
using System.Web.Mvc;
using System.Web.Security;

using Microsoft.AspNet.Identity;
using PersonalFinance.Core;
using PersonalFinance.Models;

namespace PersonalFinance.Controllers
{
    /// <summary>
    /// Sign-in, registration and the change of password.
    /// </summary>
    public class UserController : Controller
    {
        /// <summary>
        /// One service per controller instance, created together with the controller.
        /// </summary>
        private readonly AuthenticationService mService = new AuthenticationService();

        public ActionResult Login()
        {
            return View(new LoginViewModel());
        }

        [HttpPost]
        public ActionResult Login(LoginViewModel model)
        {
            if (ModelState.IsValid)
            {
                if (mService.GetUserIdentity(model.UserName, model.Password, "Forms") != null)
                {
                    // Passing false makes the cookie non-persistent, so it lasts only for the
                    // browser session.
                    FormsAuthentication.SetAuthCookie(model.UserName, false);
                    return RedirectToAction("Index", "Home");
                }
                // The empty key attaches the message to the model as a whole rather than to a
                // single field.
                ModelState.AddModelError("", "Neplatné jméno nebo heslo.");
            }
            return View(model);
        }

        public ActionResult Register()
        {
            return View("Login", new LoginViewModel());
        }

        [HttpPost]
        public ActionResult Register(LoginViewModel model)
        {
            if (ModelState.IsValid)
            {
                IdentityResult result = mService.RegisterUser(model.UserName, model.Password);
                if (result.Succeeded)
                {
                    FormsAuthentication.SetAuthCookie(model.UserName, false);
                    return RedirectToAction("Index", "Home");
                }
                // Each error from the identity result becomes its own model-level message.
                foreach (string error in result.Errors)
                {
                    ModelState.AddModelError("", error);
                }
            }
            return View("Login", model);
        }

        [HttpPost]
        public ActionResult LogOff()
        {
            FormsAuthentication.SignOut();
            return RedirectToAction("Login");
        }

        [Authorize]
        public ActionResult Manage()
        {
            return View(new ManageUserViewModel());
        }

        [Authorize]
        [HttpPost]
        public ActionResult Manage(ManageUserViewModel model)
        {
            if (ModelState.IsValid)
            {
                // A false result is reported as a wrong current password.
                if (mService.ChangeUserPassword(User.Identity.Name, model.OldPassword, model.NewPassword))
                {
                    return RedirectToAction("Index", "Home");
                }
                ModelState.AddModelError("", "Aktuální heslo není správné.");
            }
            return View(model);
        }
    }
}
