/*
 * Looks up, registers and updates users through the inherited provider. Lookups match on user name
 * alone or, for a credential check, on both user name and stored password hash.
 */
using System;

using PersonalFinance.DataRepository;

namespace PersonalFinance.Core
{
    public class UserManager : EntityManager<UserManager, UserProvider>
    {
        public PFUser GetUser(string name)
        {
            return this.Provider.GetEntity(x => x.UserName == name);
        }

        /// <summary>
        /// The hash is compared as is, so the caller must pass a value already in the same form as
        /// the stored PasswordHash.
        /// </summary>
        public PFUser GetUser(string name, string hash)
        {
            return this.Provider.GetEntity(x => x.UserName == name && x.PasswordHash == hash);
        }

        public PFUser RegisterUser(PFUser user)
        {
            // A taken user name throws InvalidOperationException and nothing is inserted.
            if (this.GetUser(user.UserName) != null)
            {
                throw new InvalidOperationException("User " + user.UserName + " already exists.");
            }

            return this.Provider.InsertEntity(user);
        }

        public PFUser UpdateUser(PFUser user)
        {
            return this.Provider.UpdateEntity(user);
        }
    }
}
