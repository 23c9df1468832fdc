/*
 * Reads, saves and deletes a user's tags, scoped to that user and sorted by name. Single quotes in
 * tag names are replaced with double quotes both when a tag is saved and when it is looked up by
 * name, so lookups match the stored names.
 */
using System;
using System.Linq;

using PersonalFinance.DataRepository;

namespace PersonalFinance.Core
{
    public class TagManager : EntityManager<TagManager, TagProvider>
    {
        public IQueryable<Tag> GetTags(UserContext user)
        {
            return this.Provider.GetEntities().Where(x => x.UserID == user.Id).OrderBy(x => x.TagName);
        }

        public Tag UpdateOrInsertTag(UserContext user, Tag tag)
        {
            tag.UserID = user.Id;
            // Example: Bob's is stored as Bob"s, and GetTag applies the same change to its
            // argument.
            tag.TagName = tag.TagName.Replace('\'', '"');
            this.Provider.UpdateOrInsertEntity(tag);

            return tag;
        }

        public Tag GetTag(UserContext user, string name)
        {
            name = name.Replace('\'', '"');
            return this.GetTags(user).FirstOrDefault(x => x.TagName == name);
        }

        public Tag GetTag(UserContext user, int id)
        {
            return this.GetTags(user).FirstOrDefault(x => x.TagID == id);
        }

        public void DeleteTag(UserContext user, int id)
        {
            Tag tag = this.GetTag(user, id);

            this.Provider.DeleteEntity(tag);
        }
    }
}
