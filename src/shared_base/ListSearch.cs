/*
 * Filters a list model's items against a search string on a background task and writes the hits
 * back into the model on the UI thread. doBegin takes a new number from a static counter shared by
 * all searches. The worker loop stops when cancelled or when a newer search has taken a higher
 * number, and complete applies results only if this search is still the latest. onComplete then
 * learns whether the search was superseded.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace shared_base
{
  public class ListSearch : BaseSearch
  {
    ListViewModel listModel;
    List<ListItemModel> results;
    int searchID;
    string searchString;
    bool longLatOnly;
    Action<bool> onComplete;
    /// <summary>
    /// Guarded by searchLock; each doBegin increments it, so only the most recent search has a
    /// searchID equal to it.
    /// </summary>
    static int searchCount = 0;
    static readonly object searchLock = new object();
    bool dialogShowing;

    public ListSearch(ListViewModel listModel, string searchString, bool longLatOnly, Action<bool> onComplete)
    {
      this.searchString = searchString;
      this.longLatOnly = longLatOnly;
      this.listModel = listModel;
      this.onComplete = onComplete;
    }

    /// <summary>
    /// With no delay, doBegin runs on the UI thread; otherwise a pool task sleeps delay
    /// milliseconds and then calls doBegin on that task's thread.
    /// </summary>
    public void begin(long delay = 0)
    {
      // gui needs time to update before we can do our search
      if (delay == 0)
      {
        State.getState().Gui.runOnUiThread(() => doBegin());
        return;
      }
      Task tsk = new Task(() =>
      {
        Task.Delay((int)delay).Wait();
        doBegin();
      });
      tsk.Start();
    }

    private bool invalidated()
    {
      lock (searchLock)
        return searchID != searchCount;
    }

    private void showDialog()
    {
      lock (searchLock)
      {
        if (false == dialogShowing)
        {
          dialogShowing = true;
        }
      }
    }

    private void hideDialog(int resultCount)
    {
      lock (searchLock)
      {
        if (dialogShowing)
        {
          dialogShowing = false;
        }
      }
    }

    private void doBegin()
    {
      lock (searchLock)
        searchID = searchCount = searchCount + 1;

      // A null search string is treated as empty, which makes every item a hit below.
      searchString = searchString == null ? String.Empty : searchString.Trim();
      AppModel.log("search begin: '" + searchString + "'");
      this.showDialog();

      // The model map and item list are fetched before the task starts and are only read inside
      // it.
      Dictionary<string, PageModel> modelMap = AppModel.CurrentApp.getModelMap();
      List<ListItemModel> listItems = listModel.getAllListitems();
      results = new List<ListItemModel>();
      Task tsk = new Task(() =>
      {
        PointInSpace myloc = State.CurrentLocation;
        string[] searchableAttributes = new string[] { "header_line", "subheader_line" };
        AppModel.log("searching in #" + listItems.Count + " items");
        int i = 0;
        foreach (ListItemModel item in listItems)
        {
          i++;
          // Cancelling keeps the hits found so far, and complete still applies them because the
          // search was not superseded.
          if (stop)
          {
            AppModel.log("search stopped");
            break;
          }
          if (invalidated())
          {
            // A newer search now owns the list, so these hits are dropped; complete will not apply
            // them either.
            results.Clear();
            break;
          }
          if (i % 20 == 0)
          {
            Thread.Yield();
          }
          if (searchString.Length == 0)
          {
            results.Add(item);
            continue;
          }
          // From here on, only items whose action target names a page in the model map can match.
          if (false == item.hasAction())
          {
            continue;
          }
          string target = item.getActionTarget();
          if (false == modelMap.ContainsKey(target))
          {
            continue;
          }
          PageModel targetModel = modelMap[target];

          float percent = (float)i / listItems.Count;
          percent *= 100;
          if (this.longLatOnly && false == targetModel.hasPoint())
          {
            continue;
          }
          List<Token> findme = Token.stringToTokenList(searchString);
          // A string made only of "+", "&" or "-" words yields no tokens, so every remaining item
          // counts as found.
          bool found = 0 == findme.Count;
          if (false == found && targetModel.getNode().hasNonEmptyAttribute("searchable_data"))
          {
            found |= match(targetModel.getNode(), "searchable_data", findme);
          }
          // Pages whose searchable_data_only has any value other than "0" are matched on
          // searchable_data alone.
          if (targetModel.getNode().getAttribute("searchable_data_only", "0").Equals("0"))
          {
            if (targetModel is ViewModel && targetModel.getNode().getTagName().Equals("view"))
            {
              ViewModel vm = (ViewModel)targetModel;
              foreach (BlockModel bm in vm.getBlocks())
              {
                // Stops at the next block once a hit is found; the block that produced the hit
                // still has all its contents checked.
                if (found)
                {
                  break;
                }
                foreach (string s in searchableAttributes)
                {
                  found |= match(bm.getNode(), s, findme);
                }
                foreach (ContentModel cm in bm.getContents())
                {
                  foreach (string s in searchableAttributes)
                  {
                    found |= match(cm.getNode(), s, findme);
                  }
                  found |= match(cm.getNode(), null, findme);
                }
              }
            }
          }
          if (found)
          {
            results.Add(item);
          }
        }
        // complete changes the list model, so it is posted to the UI thread.
        State.getState().Gui.runOnUiThread(complete);
      });
      tsk.Start();
    }

    private void complete()
    {
      bool invalid = invalidated();
      AppModel.log("search complete.  invalid: " + invalid + " resultcount: " + results.Count);
      if (false == invalid)
      {
        listModel.setCacheChildModels(true);
        listModel.CurrentListSearch = searchString;
        listModel.setListItems(results);
        AppModel.log("item overrides set: " + results.Count);
        listModel.notifyModelUpdated();
      }
      hideDialog(results.Count);
      if (null != onComplete)
      {
        onComplete(invalid);
      }
    }
  }
}
