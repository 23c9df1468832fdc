/*
 * Gives Account the generic EntityProvider read, insert, update and delete operations unchanged.
 */
namespace PersonalFinance.DataRepository
{
    public class AccountProvider : EntityProvider<Account>
    {
    }
}
