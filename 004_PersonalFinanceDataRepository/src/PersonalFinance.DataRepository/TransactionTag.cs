/*
 * Links one transaction to one tag. It carries its own TransactionTagID key, used as Identity,
 * next to both foreign keys and their navigation properties.
 */
namespace PersonalFinance.DataRepository
{
    /// <summary>
    /// Data representation for a Transaction to Tag relation
    /// </summary>
    public class TransactionTag : IEntity
    {
        public int TagID { get; set; }
        public int TransactionID { get; set; }
        public int TransactionTagID { get; set; }
        public virtual Tag Tag { get; set; }
        public virtual Transaction Transaction { get; set; }
        public int Identity
        {
            get
            {
                return TransactionTagID;
            }
        }
    }
}
