/*
 * Registers users, checks credentials and changes passwords by hashing each password with a fixed
 * salt and matching name plus hash through the user manager. A successful login yields a claims
 * identity that carries only the user name.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Security;
using System.Security.Claims;
using System.Security.Cryptography;

using PersonalFinance.DataRepository;
using Microsoft.AspNet.Identity;

namespace PersonalFinance.Core
{
    public class AuthenticationService
    {
        UserManager Manager = new UserManager();

        private const string salt = "PASSWORD_SALT_PLACEHOLDER";

        public ClaimsIdentity GetUserIdentity(string userName, string password, string authType)
        {

            string hash = this.GetPasswordHash(password);

            PFUser user = this.Manager.GetUser(userName, hash);
            if (user != null)
            {
                var claim = new Claim(ClaimTypes.Name, userName);
                return new ClaimsIdentity(new List<Claim>() { claim },
                    authType, ClaimTypes.Name, ClaimTypes.Role);
            }

            // No user has this name and hash, so the caller gets null instead of an identity.
            return null;
        }
        public IdentityResult RegisterUser(string userName, string password)
        {
            PFUser user = new PFUser() { UserName = userName, PasswordHash = this.GetPasswordHash(password) };

            try
            {
                this.Manager.RegisterUser(user);
                return IdentityResult.Success;
            }
            catch
            {
                // Any failure while registering becomes a failed result with a fixed message
                // asking for another name.
                return new IdentityResult(new string[] { "Zvolte jiné jméno." });
            }

        }

        public bool ChangeUserPassword(string userName, string currentPassword, string newPassword)
        {
            try
            {
                string currentHash = this.GetPasswordHash(currentPassword);

                PFUser user = this.Manager.GetUser(userName, currentHash);
                // A wrong current password leaves user null, so this line throws and the catch
                // returns false.
                user.PasswordHash = this.GetPasswordHash(newPassword);

                this.Manager.UpdateUser(user);

                return true;
            }
            catch
            {
                return false;
            }
        }

        private string GetPasswordHash(string password)
        {
            SHA512 provider = SHA512.Create();

            // The salt is inserted at the middle of the password: for "abcd" it goes in at index
            // 2, between "ab" and "cd". BitConverter then yields hyphen-separated hex pairs such
            // as "0A-1B-...", which is the form compared against stored hashes.
            var bytes = provider.ComputeHash(Encoding.UTF8.GetBytes(password.Insert(password.Length / 2, salt)));

            return BitConverter.ToString(bytes);
        }

    }
}
