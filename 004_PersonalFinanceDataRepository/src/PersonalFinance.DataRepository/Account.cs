/*
 * Holds one account row: its name, owning user, initial and current balances as whole numbers, and
 * links to its user and to its transactions.
 */
namespace PersonalFinance.DataRepository
{
    using System.Collections.Generic;

    /// <summary>
    /// Data representation for an Account
    /// </summary>
    public class Account : IEntity
    {
        public Account()
        {
            // Starts the transaction collection empty so a new account never holds a null
            // collection.
            Transactions = new HashSet<Transaction>();
        }
        public string AccountName { get; set; }
        public int AccountID { get; set; }
        public int UserID { get; set; }
        public int AccountInitialBalance { get; set; }
        public int AccountCurrentBalance { get; set; }
        public virtual PFUser User { get; set; }
        public virtual ICollection<Transaction> Transactions { get; set; }
        /// <summary>
        /// Returns AccountID, so the generic provider treats any positive id as an existing row.
        /// </summary>
        public int Identity
        {
            get
            {
                return AccountID;
            }
        }
    }
}
