/*
 * Keeps the user's bookmarked views as an editable list backed by app settings, one entry per view
 * ID stored under the key "bookmark." plus that ID, with the ID as the value. Every edit loads the
 * ID list from settings, changes it and writes it back through storeBookmarks. It then rebuilds
 * the shown items from loadBookmarkViews so the list matches what is stored. List items map back
 * to bookmarks through their action target.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace shared_base
{
    public class BookmarkListViewModel : ViewCollectionListViewModel
    {
        public BookmarkListViewModel(XmlNode node) : base(node, new List<ViewModel>())
        {
            setEditable(true);
            setEmptyContentHint(Strings.getString("bookmarks.empty.hint"));
        }

        /// <summary>
        /// The item's action target is the bookmark ID. removeBookmark already rebuilds the list,
        /// and the notification lets observers redraw.
        /// </summary>
        public override void removeItem(ListItemModel item)
        {
            removeBookmark(getBookmarkFor(item));
            resetBookmarkListViewModel();
            notifyModelUpdated();
        }

        /// <summary>
        /// Moves fromItem's ID in front of beforeItem's ID and stores the new order. Example: with
        /// [a, b, c] stored, moving c before a first removes c to give [a, b], then finds a at
        /// index 0 and inserts there, giving [c, a, b].
        /// </summary>
        public override void moveItemBefore(ListItemModel fromItem, ListItemModel beforeItem)
        {
            String fromID = getBookmarkFor(fromItem);
            String beforeID = getBookmarkFor(beforeItem);

            // load old order
            List<String> bookmarkIDs = loadBookmarks();

            // remove from old position
            bookmarkIDs.Remove(fromID);

            // insert at new position (before beforeID; at the top when it is not listed)
            int before = bookmarkIDs.IndexOf(beforeID);
            bookmarkIDs.Insert(before < 0 ? 0 : before, fromID);
            storeBookmarks(bookmarkIDs);
            resetBookmarkListViewModel();
            notifyModelUpdated();
        }

        /// <summary>
        /// Only works for items created as SpecialListItemModel; any other item type makes the cast
        /// throw InvalidCastException.
        /// </summary>
        private String getBookmarkFor(ListItemModel item)
        {
            return ((SpecialListItemModel)item).getActionTarget();
        }

        public void resetBookmarkListViewModel()
        {
            reset(loadBookmarkViews());
        }

        /// <summary>
        /// The result follows the enumeration order of the settings dictionary, which
        /// storeBookmarks arranges to match the stored list.
        /// </summary>
        private static List<String> loadBookmarks()
        {
            List<String> list = new List<String>();
            Dictionary<String, string> s = AppModel.CurrentApp.Settings.load();
            foreach (KeyValuePair<string, string> pair in s)
            {
                if (pair.Key.StartsWith("bookmark."))
                {
                    list.Add(pair.Value);
                }
            }
            return list;
        }

        /// <summary>
        /// IDs whose view can't be found, or isn't a ViewModel, are left out of the result but stay
        /// in settings.
        /// </summary>
        public static List<ViewModel> loadBookmarkViews()
        {
            List<ViewModel> list = new List<ViewModel>();
            foreach (String bm in loadBookmarks())
            {
                PageModel pageModel = AppModel.CurrentApp.lookupView(bm);

                if (pageModel != null && pageModel is ViewModel)
                {
                    list.Add((ViewModel)pageModel);
                }
            }
            AppModel.log("found valid bookmarks: " + list.Count);
            return list;
        }

        /// <summary>
        /// Old bookmark keys are removed first so that IDs dropped from bms disappear. A duplicate
        /// ID in bms maps to the same key and is stored once.
        /// </summary>
        private static void storeBookmarks(List<String> bms)
        {
            Dictionary<String, string> s = AppModel.CurrentApp.Settings.load();
            foreach (string bm in loadBookmarks())
            {
                s.Remove("bookmark." + bm);
            }
            // A copy has no freed slots to refill, so the bookmarks are added below in bms order.
            s = new Dictionary<String, string>(s);
            foreach (string bm in bms)
            {
                s["bookmark." + bm] = bm;
            }
            AppModel.CurrentApp.Settings.store(s);
        }

        public void addBookmark(String viewID)
        {
            AppModel.log("add bm: " + viewID);
            List<String> bms = loadBookmarks();
            bms.Add(viewID);
            storeBookmarks(bms);
            resetBookmarkListViewModel();
        }

        public void removeBookmark(String viewID) 
        {
            List<String> bms = loadBookmarks();
            bms.Remove(viewID);
            storeBookmarks(bms);
            resetBookmarkListViewModel();
        }

        /// <summary>
        /// The index refers to the current list items, and the view ID comes from the item node's
        /// "id" attribute. An index outside the list throws.
        /// </summary>
        public void removeBookmark(int index)
        {

            removeBookmark(getListItems()[index].getNode().getAttribute("id"));
        }

    }
}
