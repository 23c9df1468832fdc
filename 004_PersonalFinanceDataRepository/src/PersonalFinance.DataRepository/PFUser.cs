/*
 * Holds one user row: the name and password hash, plus the tags and accounts the user owns, both
 * collections starting empty.
 */
namespace PersonalFinance.DataRepository
{
    using System.Collections.Generic;

    /// <summary>
    /// Data representation for a user
    /// </summary>
    public class PFUser : IEntity
    {
        public PFUser()
        {
            Tags = new HashSet<Tag>();
            Accounts = new HashSet<Account>();
        }
        public int UserID { get; set; }
        public string UserName { get; set; }
        public string PasswordHash { get; set; }
        public virtual ICollection<Tag> Tags { get; set; }
        public virtual ICollection<Account> Accounts { get; set; }
        /// <summary>
        /// Returns UserID, so a positive id makes saving an update rather than an insert.
        /// </summary>
        public int Identity
        {
            get
            {
                return UserID;
            }
        }
    }
}
