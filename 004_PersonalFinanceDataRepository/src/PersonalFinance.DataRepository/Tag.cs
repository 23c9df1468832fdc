/*
 * Holds one tag row: its name and owning user, plus collections of transactions and of
 * transaction-tag link rows, both starting empty.
 */
namespace PersonalFinance.DataRepository
{
    using System.Collections.Generic;

    /// <summary>
    /// Data representation for a tag.
    /// </summary>
    public class Tag : IEntity
    {
        public Tag()
        {
            Transactions = new HashSet<Transaction>();
            TransactionTags = new HashSet<TransactionTag>();
        }
        public int TagID { get; set; }
        public string TagName { get; set; }
        public int UserID { get; set; }
        public virtual PFUser User { get; set; }
        public virtual ICollection<Transaction> Transactions { get; set; }
        public virtual ICollection<TransactionTag> TransactionTags { get; set; }
        /// <summary>
        /// Returns TagID, which UpdateOrInsertEntity checks for a value above zero.
        /// </summary>
        public int Identity
        {
            get
            {
                return TagID;
            }
        }
    }
}
