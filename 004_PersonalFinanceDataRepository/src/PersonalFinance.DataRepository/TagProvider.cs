/*
 * Gives Tag the generic EntityProvider read, insert, update and delete operations unchanged.
 */
namespace PersonalFinance.DataRepository
{
    public class TagProvider : EntityProvider<Tag>
    {
    }
}
