/*
 * Wraps the stored user that is looked up by the identity's name at construction, and exposes its
 * ID and user name for the managers' per-user filtering. The principal overload and both Create
 * methods forward to the identity constructor.
 */
using PersonalFinance.DataRepository;
using System.Security.Principal;

namespace PersonalFinance.Core
{
    public class UserContext
    {
        public PFUser User { get; private set; }
        public int Id { get { return this.User.UserID; } }

        public string UserName { get { return this.User.UserName; } }

        public UserContext(IPrincipal identity) : this(identity.Identity) {}
        public UserContext(IIdentity identity)
        {
            this.User = EntityManager<UserManager, UserProvider>.New().GetUser(identity.Name);
        }

        public static UserContext Create(IPrincipal identity)
        {
            return new UserContext(identity);
        }

        public static UserContext Create(IIdentity identity)
        {
            return new UserContext(identity);
        }

    }
}
