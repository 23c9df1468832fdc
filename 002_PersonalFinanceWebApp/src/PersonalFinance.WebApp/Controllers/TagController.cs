/*
 * Lists, creates, edits and deletes the signed-in user's tags through the inherited TagManager,
 * with TagViewModel serving as both the list row and the edit form. Create and Edit share the Edit
 * view. A posted ID above zero reloads the stored tag and returns 404 when none is found; any
 * other ID builds a new Tag.
 */
using System.Linq;
using System.Web.Mvc;

using PersonalFinance.Core;
using PersonalFinance.DataRepository;
using PersonalFinance.Models;

namespace PersonalFinance.Controllers
{
    /// <summary>
    /// The user's tags.
    /// </summary>
    public class TagController : AbstractAuthController<TagManager>
    {
        public ActionResult Index()
        {
            return View(Manager.GetTags(UserContext).ToList().Select(x => new TagViewModel { ID = x.TagID, Name = x.TagName }));
        }

        public ActionResult Create()
        {
            return View("Edit", new TagViewModel());
        }

        public ActionResult Edit(int id)
        {
            Tag tag = Manager.GetTag(UserContext, id);
            if (tag == null)
            {
                return HttpNotFound();
            }
            return View(new TagViewModel { ID = tag.TagID, Name = tag.TagName });
        }

        [HttpPost]
        public ActionResult Edit(TagViewModel model)
        {
            if (!ModelState.IsValid)
            {
                return View(model);
            }
            Tag tag = model.ID > 0 ? Manager.GetTag(UserContext, model.ID) : new Tag();
            if (tag == null)
            {
                return HttpNotFound();
            }
            tag.TagName = model.Name;
            Manager.UpdateOrInsertTag(UserContext, tag);
            // Unlike the account screens, saving always goes back to the tag list rather than to a
            // remembered screen.
            return RedirectToAction("Index");
        }

        [HttpPost]
        public ActionResult Delete(int id)
        {
            Manager.DeleteTag(UserContext, id);
            return RedirectToAction("Index");
        }
    }
}
