using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using dradavex.android;

namespace shared_base
{
    /// <summary>
    /// represents a guiaction that conforms to the datstructure specification
    /// e.g. with a target for lookup and subsequent actions.
    /// </summary>
    public class ViewAction
    {

        /// <summary>
        /// Guards disableCount; actions stay disabled while any disable window is open.
        /// </summary>
        private static readonly object lck = new object();
        private static int disableCount = 0;

        /// <summary>
        /// Setting true opens one window and false closes one, so the two must be paired: two opens
        /// and one close still leave actions disabled.
        /// </summary>
        public static bool ActionsDisabled
        {

            get
            {
                lock (lck)
                {
                    return disableCount > 0; // hack for sync call
                }
            }
            set
            {
                lock (lck)
                {
                    if (value)
                        disableCount++;
                    else
                        disableCount--;
                }
            }
        }

        /// <summary>
        /// Opens a window now and closes it after the delay on a background task. Overlapping calls
        /// stack: calls at 0 and 300 ms with 400 ms each keep actions disabled until 700 ms.
        /// </summary>
        public static void disableActionsFor(int millis)
        {
            ActionsDisabled = true;
            Task t = new Task(() =>
            {
                Task.Delay(millis).Wait();
                ActionsDisabled = false;
            });
            t.Start();
        }

        /// <summary>
        /// will not navigate to the model's parent. if this is needed, use opentPage directly.
        /// </summary>
        /// <param name="actionTarget"></param>
        public static bool fire(String actionTarget, bool animateForward = true)
        {
            // Uses the currently active tab.
            return fire(actionTarget, State.getState().CurrentlyActiveTab, animateForward);
        }


        /// <summary>
        /// Unless told to ignore the throttle, a fire during an open window is refused and logged,
        /// and each accepted fire opens a 400 ms window, so a quick double tap triggers once.
        /// Returns false for a null target.
        /// </summary>
        public static bool fire(String actionTarget, int tab, bool animateForward = true, bool ignoreDisableActionsProperty = false)
        {
            if (!ignoreDisableActionsProperty)
            {
                if (ActionsDisabled)
                {
                    AppModel.log("actionsDisabled. " + actionTarget);
                    return false;
                }
                disableActionsFor(400);
            }
            if (actionTarget != null)
            {
                // The suffix checks run before any prefix check, so a target ending in
                // _scanbarcode or _direction is handled there first.
                AppModel.log("fire: '" + actionTarget + "'");
                // superapp
                if (actionTarget.EndsWith("_scanbarcode"))
                {
                    new Barcode().go();
                    return true;
                }
                if (actionTarget.EndsWith("_direction"))
                {
                    // Opens a compass for the page on top of the active tab, and only when that
                    // page has a point.
                    PageModel pm = State.getState().Gui.peekModel(State.getState().CurrentlyActiveTab);
                    if (pm != null && pm.hasPoint())
                    {
                        State.getState().Gui.showModel(new CompassModel(pm.getNode()), State.getState().CurrentlyActiveTab);
                        return true;
                    }
                    return false;
                }
                // An installed subapp is pushed directly. Otherwise the user is asked, and a yes
                // starts an update that adds the subapp.
                if (actionTarget.StartsWith("SUBAPP:"))
                {
                    string subappID = actionTarget.Replace("SUBAPP:", string.Empty);
                    if (State.getState().subappAvailable(subappID))
                    {
                        State.getState().Gui.pushSubapp(subappID);
                    }
                    else
                    {
                        SimpleDialog.showYesNoDialog(Strings.getString("subapp.confirm.install"), (yes) =>
                        {
                            if (yes) ViewAction.updateAction(subappID, true, true);

                        });
                    }
                    return true;
                }
                // push pull action w/o blocking
                if (actionTarget.StartsWith("devappclick://"))
                {
                    new TeltatiaDevapp().processAction(actionTarget);
                    return true;
                }
                if (actionTarget.StartsWith("map://route="))
                {
                    new Route(actionTarget, null).processAction();
                    return true;
                }
                if (actionTarget.StartsWith("vcard://"))
                {
                    new VcardSupport().process(actionTarget);
                    return true;
                }
                if (actionTarget.StartsWith("imageselect://"))
                {
                    new TeltatiaImageEmail().processAction(actionTarget);
                    return true;
                }
                if (actionTarget.StartsWith("imagesend://"))
                {
                    new TeltatiaImageEmail().processAction(actionTarget);
                    return true;
                }
                if (actionTarget.StartsWith("imagetake://"))
                {
                    new TeltatiaImageEmail().processAction(actionTarget);
                    return true;
                }
                if (actionTarget.StartsWith("imageremove://"))
                {
                    new TeltatiaImageEmail().processAction(actionTarget);
                    return true;
                }
                if (actionTarget.StartsWith("formedit://"))
                {
                    new TeltatiaImageEmail().processAction(actionTarget);
                    return true;
                }
                if (actionTarget.StartsWith("registerchannel://"))
                {
                    State.getState().AbfallDB.registerRaw(actionTarget, State.getState().Gui.peekModel(State.getState().CurrentlyActiveTab));
                    return true;
                }
                if (actionTarget.StartsWith("unregisterchannel://"))
                {
                    State.getState().AbfallDB.unregisterRaw(actionTarget, State.getState().Gui.peekModel(State.getState().CurrentlyActiveTab));
                    return true;
                }
                // The number is shown for confirmation and then opened in the dialer rather than
                // called.
                if (actionTarget.StartsWith("tel://"))
                {
                    actionTarget = actionTarget.Replace("tel://", string.Empty);
                    SimpleDialog d = SimpleDialog.showYesNoDialog(Strings.getString("confirm.call.number") + " " + actionTarget, (yes) =>
                    {
                        if (yes)
                        {
                            var callIntent = new Android.Content.Intent(Android.Content.Intent.ActionDial); Android.Net.Uri callUri = Android.Net.Uri.Parse("tel:" + actionTarget);
                            callIntent.SetData(callUri);
                            MainActivity.CURRENT.StartActivity(callIntent);
                        }
                    });
                    return true;
                }
                if (actionTarget.StartsWith("email://"))
                {

                    // Opens a send chooser addressed to the text after the prefix.
                    string address = actionTarget.Replace("email://", string.Empty);
                    AppModel.log("email://" + address);
                    Android.Content.Intent emailIntent = new Android.Content.Intent(Android.Content.Intent.ActionSend);
                    emailIntent.SetType("plain/text");
                    emailIntent.PutExtra(Android.Content.Intent.ExtraEmail, new string[] { address });
                    MainActivity.CURRENT.StartActivity(Android.Content.Intent.CreateChooser(emailIntent, "Email"));

                    return true;
                }



                // Bookmark targets in the form "APPID_set_bookmark:VIEW", as rewritten by State,
                // save the view ID after the colon.
                if(AppModel.CurrentApp.BookmarkModel != null && actionTarget.StartsWith(AppModel.CurrentApp.getID() + "_set_bookmark:")){
                    var parts = actionTarget.Split(':');
                    AppModel.CurrentApp.BookmarkModel.addBookmark(parts[1]);
                    AppModel.CurrentApp.BookmarkModel.notifyModelUpdated();
                    Toast.toast(Strings.getString("bookmark.saved"), false);
                    return true;
                }

                if (actionTarget.StartsWith("openurl://"))
                {
                    actionTarget = actionTarget.Replace("openurl://", string.Empty);
                    // openurl://fischen_v2_IDX_FIS_BURGEN/_static_html/burgen.html
                    if (actionTarget.Contains("/"))
                    {
                        var current = State.getState().Gui.peekModel(State.getState().CurrentlyActiveTab);
                        // The current page's view ID becomes the caller of the web page.
                        actionTarget = "web://" + current.getID() + "###http://" + actionTarget;
                    }
                }
                PageModel m = null;
                if (actionTarget.StartsWith("web://"))
                {
                    actionTarget = actionTarget.Replace("web://", string.Empty);
                    int protokollStart = actionTarget.IndexOf("###");
                    String callerID = actionTarget.Substring(0, protokollStart);
                    String actualUrl = actionTarget.Substring(callerID.Length +3);

                    if (actualUrl.StartsWith("internal://"))
                    {
                        actionTarget = actualUrl.Substring("internal://".Length);
                    }
                    else
                    {
                        m = AppModel.CurrentApp.lookupView(callerID);
                        if (m == null)
                        {
                            Toast.toast("Nicht gefunden.", true);
                            return false;
                        }
                        m = new WebViewModel(m.getNode(), actualUrl);
                    }

                }
                if (actionTarget.StartsWith("nearthis://"))
                {
                    actionTarget = actionTarget.Substring("nearthis://".Length);
                    String[] split = actionTarget.Split(',');
                    // Expects four comma-separated fields; a parent that is no page gives no filter.
                    m = AppModel.CurrentApp.lookupView(split[3]);
                    PageModel parentModel = AppModel.CurrentApp.lookupView(split[2]);
                    HashSet<String> filter = parentModel == null ? null : parentModel.getPoiFilter();
                    if (m != null)
                    {
                        PointInSpace point = new PointInSpace(split[0], split[1]);
                        m = new PointListViewModel(m.getNode(), point, filter);
                    }
                }
                if (actionTarget.StartsWith("nearthismap://"))
                {
                    actionTarget = actionTarget.Substring("nearthismap://".Length);
                    m = AppModel.CurrentApp.lookupView(actionTarget);
                    if (m != null)
                    {
                        m = new MapModel(m, m.getPoint());
                    }
                }
                // original behaviour - geo routing into sub views
                if (actionTarget.StartsWith("topcat://"))
                {
                    String[] split = actionTarget.Substring("topcat://".Length).Split(':');
                    String category = split[0];
                    PageModel p = AppModel.CurrentApp.lookupView(split[1]);
                    new ViewSearch((SpecialViewModel)p).begin(category, 0, null); // null = must be a paged search launched from map
                    return true;
                }

                // common/fallback
                if (m == null)
                {
                    // Anything not resolved above is treated as a plain view ID.
                    m = AppModel.CurrentApp.lookupView(actionTarget);
                }
                // With list redirects enabled, a list with exactly one item whose target resolves
                // opens that target instead of the list.
                if (AppModel.CurrentApp != null && AppModel.CurrentApp.hasListRedirect()
                       && m is ListViewModel)
                {
                    var pm = m as ListViewModel;
                    var list = pm.getListItems();
                    if (list.Count == 1)
                    {
                        String redirectID = list[0].getActionTarget();
                        if (redirectID != null && AppModel.CurrentApp.lookupView(redirectID) != null)
                        {
                            m = AppModel.CurrentApp.lookupView(redirectID);
                        }
                    }
                }
                // Weather and pharmacy views run their own flows instead of being shown directly.
                // A pharmacy view without a handler returns false.
                if(m != null && m.isWetter())
                {
                    Wetter wetter = new Wetter((ViewModel)m, tab);
                    wetter.begin();
                    return true;
                }
                if(m != null && m is ViewModel && ((ViewModel)m).isApothekenView())
                {
                    var apo = Apotheken.forModel(m as ViewModel);
                    if(apo == null)
                    {
                        return false;
                    }
                    apo.begin(true);
                    return true;
                }
                // Visits to views, and to lists when Clicks exists, are recorded by view ID.
                if (m is ViewModel || (m is ListViewModel && Clicks.Instance!=null))
                {
                    Clicks.Instance.add(m.getID());
                }
                if (m == null)
                {
                    Toast.toast("Nicht gefunden.", true);
                    return false;
                }
                // The resolved page is shown on the requested tab.
                State.getState().Gui.showModel(m, tab);
                return true;
            }
            return false;
        }

        public static bool activeUpdate = false;

        /// <summary>
        /// While activeUpdate is true, calls return without starting an Updater. Updates of the
        /// main app clear UpdateAvailable; subapp additions leave it as it is.
        /// </summary>
        public static void updateAction(string appID, bool addingSubapps = false, bool showAppUpToDate = true)
        {
            if (activeUpdate)
            {
                // ignore click
                return;
            }
            if(!addingSubapps)
            {
                State.UpdateAvailable = false;
            }
            Updater updater = new Updater(appID, addingSubapps, false, true);
            updater.setShowAppUpToDate(showAppUpToDate);
            updater.begin();

        }


        /// <summary>
        /// Does nothing unless Setup.DEV_APP is set.
        /// </summary>
        public static void pushDevappController()
        {
            if (Setup.DEV_APP)
            {
                new TeltatiaDevapp().pushMainMenu();
            }
        }

    }
}
