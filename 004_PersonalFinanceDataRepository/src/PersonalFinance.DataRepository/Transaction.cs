/*
 * Holds one money movement on an account: an integer amount, a date, a description, an optional
 * category tag, a type code and its tag link rows. The type is stored as a plain int, and
 * TransactionTypeEnum reads and writes that same field.
 */
namespace PersonalFinance.DataRepository
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Data representation for a transaction.
    /// </summary>
    public class Transaction : IEntity
    {
        public Transaction()
        {
            TransactionTags = new HashSet<TransactionTag>();
        }
        public int TransactionID { get; set; }
        public int AccountID { get; set; }
        public int TransactionAmount { get; set; }
        /// <summary>
        /// Nullable, so a transaction may have no category tag.
        /// </summary>
        public int? TransactionCategoryTagID { get; set; }
        public DateTime TransactionDate { get; set; }
        public string TransactionDescription { get; set; }
        public int TransactionType { get; set; }
        public virtual Account Account { get; set; }
        public virtual Tag Tag { get; set; }
        public virtual ICollection<TransactionTag> TransactionTags { get; set; }
        public int Identity
        {
            get
            {
                return TransactionID;
            }
        }
        /// <summary>
        /// Plain casts both ways: a stored 2 reads back as Transfer, and setting Reccurent stores
        /// 3.
        /// </summary>
        public TransactionTypeEnum TransactionTypeEnum
        {
            get
            {
                return (TransactionTypeEnum)TransactionType;
            }
            set
            {
                TransactionType = (int)value;
            }
        }
    }

    public enum TransactionTypeEnum
    {
        Normal = 1,
        Transfer = 2,
        Reccurent = 3,
    }
}
