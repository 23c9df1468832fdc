/*
 * Gives Transaction the generic EntityProvider read, insert, update and delete operations
 * unchanged.
 */
namespace PersonalFinance.DataRepository
{
    public class TransactionProvider : EntityProvider<Transaction>
    {
    }
}
