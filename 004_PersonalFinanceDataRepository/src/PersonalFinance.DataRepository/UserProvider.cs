/*
 * Gives PFUser the generic EntityProvider read, insert, update and delete operations unchanged.
 */
namespace PersonalFinance.DataRepository
{
    public class UserProvider : EntityProvider<PFUser>
    {
    }
}
