/*
 * Holds the process-wide app state as a lazily built singleton. On the first getState it scans
 * external files and maps the dev or internal main bundle, the other .dat bundles and the .update
 * bundles into per-app resource lists ordered newest first. It then picks a language-specific base
 * app and loads it. loadApp turns an app's plist into an AppModel, makes it the current app, and
 * registers its enabled views, menu items and image replacements. Static helpers resolve files and
 * custom URLs against those lists, rewrite action attributes so ViewAction can route them, and
 * persist the geofencing and auto-update state through Settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using dradavex.android;

namespace shared_base
{
    public class State
    {

        private static System.Globalization.NumberFormatInfo nfi;
        /// <summary>
        /// One VirtualApp per app ID. mapResource keeps this free of duplicate IDs and keeps each
        /// entry's Dat list sorted by descending timestamp.
        /// </summary>
        private List<VirtualApp> allApps = new List<VirtualApp>();
        /// <summary>
        /// Runs before any static member is used, so GeofencingEnabled starts from the stored
        /// value, or false if none is stored.
        /// </summary>
        static State()
        {
            nfi = new System.Globalization.NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            loadGeofencingSetting();
        }

        /// <summary>
        /// Private, so instances come only from getState.
        /// </summary>
        private State()
        {
            LatestSorts = new Dictionary<string, TeltatiaSort>();
        }

        public static string InitialViewAfterStartup { get; set; }

        public Dictionary<string, TeltatiaSort> LatestSorts { get; private set; }

        public static bool UpdateAvailable { get; set; }

        private static bool _geoEnabled;
        /// <summary>
        /// Setting it writes the value to the "geofencing" settings under "enabled" as "True" or
        /// "False", the form loadGeofencingSetting reads back.
        /// </summary>
        public static bool GeofencingEnabled
        {
            get
            {
                return _geoEnabled;
            }
            set
            {
                _geoEnabled = value;
                var settings = new Settings("geofencing").load();
                settings["enabled"] = _geoEnabled.ToString();
                new Settings("geofencing").store(settings);
            }
        }
        /// <summary>
        /// A missing key gives the passed default. A stored value that fails to parse leaves the
        /// flag false, because TryParse sets its out argument to false on failure. A stored value
        /// always overrides the app default passed in by doInitializeStateAndLoadBaseApp.
        /// </summary>
        private static void loadGeofencingSetting(bool defaultValue = false)
        {
            var settings = new Settings("geofencing").load();
            if (settings.ContainsKey("enabled"))
            {
                Boolean.TryParse(settings["enabled"], out _geoEnabled);
            }
            else
            {
                _geoEnabled = defaultValue;
            }
        }
        public static DradavexApp DradavexApp { get; set; }
        // Singleton
        private static State rootState;
        private static bool _stateLoaded = false;

        /// <summary>
        /// Drops the singleton so the next getState rebuilds everything from the bundle files.
        /// </summary>
        public static void clearState()
        {
            rootState = null;
            _stateLoaded = false;
        }

        public static bool stateLoaded()
        {
            return _stateLoaded;
        }
        public static State getState()
        {
            return getState(null);
        }

        /// <summary>
        /// Builds the state only on first use; a progress receiver passed on later calls is
        /// ignored. _stateLoaded turns true only after the base app has loaded.
        /// </summary>
        public static State getState(ProgressReceiver progress)
        {
            if (rootState == null)
            {
                rootState = new State();
                rootState.doInitializeStateAndLoadBaseApp(progress);
                _stateLoaded = true;
            }
            return rootState;
        }

        /// <summary>
        /// DistributedAppID is the main bundle's default app, BaseAppID is the language-specific
        /// app chosen from it, and CurrentAppID follows whichever app loadApp loaded last.
        /// </summary>
        public string DistributedAppID { get; private set; }
        public string BaseAppID { get; private set; }
        public string CurrentAppID { get; private set; }

        // View-State
        public int CurrentlyActiveTab { get; set; }

        public AbfallDB AbfallDB { get; set; }

        public GuiBase Gui { get; set; }

        public static LanguageSupport Language { get; private set; }

        /// <summary>
        /// keep this in mind, even if it's not really suited for a static variable.
        /// </summary>
        public static double CurrentHeading { get; set; }

        private static PointInSpace currentLocation;

        public static PointInSpace CurrentLocation
        {
            get
            {
                return currentLocation;
            }
            set
            {
                // A geofence-enter call is allowed for the first fix. After that, the new fix must
                // be at least 2 m from the location of the last such call and, if it reports
                // accuracy, that accuracy must be 10 or less. For example, a fix 50 m away with
                // accuracy 15 is stored but sends no notification.
                bool geofenceFilterOk = lastGeofenceEnterCallLocation == null;
                if (lastGeofenceEnterCallLocation != null)
                {
                    if ((value.HasAccuracy && value.Accuracy <= 10 && lastGeofenceEnterCallLocation.getDistanceInMeters(value) >= 2.0)
                        || (!value.HasAccuracy && lastGeofenceEnterCallLocation.getDistanceInMeters(value) >= 2.0))
                        geofenceFilterOk = true;
                }
                // The location is stored whether or not a notification follows.
                currentLocation = value; // assume no errors after this point
                if (GeofencingEnabled && geofenceFilterOk)
                {
                    var cur = AppModel.CurrentApp;
                    if (cur != null)
                    {
                        cur.notifyGeofenceEnter(currentLocation);
                        // Updated only when a notification is actually sent, so the 2 m are
                        // measured from the last notified point, not from the last fix.
                        lastGeofenceEnterCallLocation = currentLocation;
                    }
                }
            }
        }
        private static PointInSpace lastGeofenceEnterCallLocation;

        /// <summary>
        /// Adds the bundle to every app ID it declares. An existing app gets it inserted before the
        /// first resource with an older timestamp; a new ID gets a new VirtualApp. For example,
        /// [300, 100] plus 200 gives [300, 200, 100]. An equal timestamp goes after the existing
        /// one, so the earlier-mapped bundle wins ties in first-match lookups.
        /// </summary>
        public void mapResource(DatResource dat)
        {
            foreach (string appID in dat.AppIDs)
            {
                bool exists = false; // only <- config.plist
                foreach (VirtualApp vapp in allApps)
                {
                    if (vapp.AppID.Equals(appID))
                    {
                        exists = true;
                        // ScheduleView: multiple resources can contain/define same view IDs.
                        // we assume we want to use the resource with the greatest timestamp.
                        // so we order them by their timestamp. (greatest first)
                        bool inserted = false;
                        long ownTimestamp = dat.Timestamp;
                        for (int i = 0; i < vapp.Dat.Count; i++)
                        {
                            long theirTimestamp = vapp.Dat[i].Timestamp;
                            if (ownTimestamp > theirTimestamp)
                            {
                                vapp.Dat.Insert(i, dat);
                                inserted = true;
                                break;
                            }
                        }
                        if (!inserted)
                        {
                            vapp.Dat.Add(dat); // makes sense if we had 0 earlier...
                        }
                    }
                }
                if (!exists)
                {
                    allApps.Add(new VirtualApp(dat, appID));
                }
            }
        }

        /// <summary>
        /// Linear search by exact ID; returns null when no bundle declared the ID.
        /// </summary>
        VirtualApp getResource(string appID)
        {
            foreach (VirtualApp vapp in allApps)
            {
                if (vapp.AppID.Equals(appID))
                {
                    return vapp;
                }
            }
            return null;
        }
        /// <summary>
        /// The order matters here. The main bundle is mapped first so its timestamp is known before
        /// .update bundles are compared with it. AbfallDB must exist before loadApp, which uses it.
        /// </summary>
        void doInitializeStateAndLoadBaseApp(ProgressReceiver progress) // not the subapps
        {
            if (progress != null)
            {
                progress.setProgress(0);
            }
            long mainAppTimestamp = 0;
            bool dev = false;
            allApps.Clear();
            List<string> available = new Files().listExternalFilesAt(string.Empty);

            // A devapp.dat in external storage replaces the internal app_plist2.dat as the main
            // bundle; only the first match is used.
            foreach (string file in available)
            {
                if (file.Equals("devapp.dat"))
                {
                    DatResource dat = new DatResource(new Files().getExternalFile("devapp.dat", false, true));
                    mapResource(dat);
                    DistributedAppID = dat.DefaultAppID;
                    dev = true;
                    mainAppTimestamp = dat.Timestamp;
                    AppModel.log("dat file: " + file);
                    break;
                }
            }

            if (!dev)
            {
                DatResource dat = new DatResource(new Files().getInternalFile("app_plist2.dat", true));
                mapResource(dat);
                DistributedAppID = dat.DefaultAppID;
                mainAppTimestamp = dat.Timestamp;
                AppModel.log("internal dat file added. (" + DistributedAppID + ")");
            }
            // The remaining external .dat bundles add or extend apps. Their position per app
            // depends on timestamps, not on this loop order.
            foreach (string file in available)
            {
                if (!file.Equals("devapp.dat") && file.EndsWith(".dat"))
                {
                    DatResource dat = new DatResource(new Files().getExternalFile(file, false, true));
                    mapResource(dat);
                    AppModel.log("dat file: " + file);
                }
            }
            // .update bundles are mapped last, after every .dat bundle.
            foreach (string file in available)
            {
                if (file.EndsWith(".update"))
                {
                    AppModel.log("update file found: " + file);
                    DatResource dat = new DatResource(new Files().getExternalFile(file, false, true));
                    // older is true when the update bundle is older than the main bundle. In that
                    // case its plists are hidden, but the bundle is still mapped, so its other
                    // files stay reachable.
                    bool older = dat.Timestamp < mainAppTimestamp;
                    if (older) // ignoring update-dats because the main user dat is newer
                    {
                        foreach (string updatedAppID in dat.AppIDs)
                        {
                            dat.ignorePlist(updatedAppID);
                        }
                    }
                    mapResource(dat);
                    AppModel.log("dat file: " + file);
                }
            }
            // init language
            foreach(DatResource res in getResource(DistributedAppID).Dat){
                // Language data comes from the newest resource of the distributed app that holds
                // its default app's plist.
                if (res.hasPlist(res.DefaultAppID)) {
                    Language = new LanguageSupport(res.getPlist(res.DefaultAppID).getRoot());
                    break;
                }
            }
            // Falls back to "de" unless the device reports a two-letter language code. The splits
            // below keep only the part before a hyphen or underscore.
            string sysLanguage = "de";
            string loc = Java.Util.Locale.Default.Language;
            if (loc != null && loc.Length == 2)
                sysLanguage = loc;

            if (sysLanguage.Contains("-"))
            {
                sysLanguage = sysLanguage.Substring(0, sysLanguage.IndexOf("-"));
            }
            if (sysLanguage.Contains("_"))
            {
                sysLanguage = sysLanguage.Substring(0, sysLanguage.IndexOf("_"));
            }
            AppModel.log("current language: " + sysLanguage);
            // The language table maps the language code to an app ID, which becomes both the base
            // app and the current app.
            string languageAppID = Language.getAppID(sysLanguage);
            BaseAppID = languageAppID;
            CurrentAppID = BaseAppID;
            AppModel.log("dist app: " + DistributedAppID);
            AppModel.log("base app: " + BaseAppID);
            AppModel.log("current app id set to base app id");
            AppModel.log("selected base app id: " + languageAppID);
            // Click data is loaded only when Clicks has no instance yet.
            if (Clicks.Instance == null)
            {
                Clicks.load();
            }
            AbfallDB = new AbfallDB(CurrentAppID, MainActivity.CURRENT);
            AppModel.log("loading baseapp: " + BaseAppID);
            // loadApp sets AppModel.CurrentApp and CurrentAppID again as a side effect.
            AppModel appmodel = loadApp(BaseAppID, progress);
            // Notification rescheduling is posted to the current activity's UI thread instead of
            // running on the loading thread.
            MainActivity.CURRENT.RunOnUiThread(() => {
                AbfallDB.reapplyNotifications();
            });
            // Re-reads geofencing with the base app's default, which only takes effect when no
            // value is stored.
            loadGeofencingSetting(appmodel.getGeofencingDefault());
        }

        public List<DatResource> getDatResourcesForCurrentApp()
        {
            return getDatResources(CurrentAppID);
        }
        /// <summary>
        /// Returns an empty list rather than null for unknown IDs, so callers can test Count or
        /// iterate directly.
        /// </summary>
        public List<DatResource> getDatResources(string appID)
        {
            var vapp = getResource(appID);
            return vapp != null ? vapp.Dat : new List<DatResource>();
        }

        /// <summary>
        /// Accepts IDs with or without the "SUBAPP:" prefix. An app counts as available when at
        /// least one bundle declared its ID.
        /// </summary>
        public bool subappAvailable(string subappID)
        {
            subappID = subappID.Replace("SUBAPP:", string.Empty);
            return getDatResources(subappID).Count > 0;
        }

        public List<string> getAllAvailableApps()
        {
            List<string> appIDs = new List<string>();
            foreach (VirtualApp vapp in this.allApps)
            {
                appIDs.Add(vapp.AppID);
            }
            return appIDs;
        }
        /// <summary>
        /// syntax: ap[APPNAME]://[VIEWID|ACTION_TARGET]
        /// example: aparsuper://XYZ_IDX_KULTUR_NACHT_VERGIFT
        /// the object is opened within the containing app. if no matching app exists,
        /// an appropriate appstore is linked.
        /// </summary>
        /// <param name="viewIDorURL"></param>
        public static void openCustomUrl(string viewIDorURL)
        {
            string prefix = "ap" + Setup.APP_ID.Replace("_", ".") + "://";
            if (viewIDorURL.StartsWith(prefix))
            {
                viewIDorURL = viewIDorURL.Substring(prefix.Length);
            }
            else
                return;

            // The app ID ends at the first underscore, and its dots turn back into underscores:
            // "ab.c_VIEW" gives app "ab_c" and target "ab_c_VIEW". An underscore at position 0, or
            // none at all, ends processing.
            int appIdEnd = viewIDorURL.IndexOf('_');
            if (appIdEnd <= 0)
            {
                // invalid
                return;
            }
            string appID = viewIDorURL.Substring(0, appIdEnd).Replace(".", "_");
            bool web = viewIDorURL.Contains("###http://");
            bool webs = viewIDorURL.Contains("###https://");
            if (web || webs)
            {
                viewIDorURL = "web://" + appID + viewIDorURL.Substring(appIdEnd);
            }
            else
            {
                viewIDorURL = appID + viewIDorURL.Substring(appIdEnd);
            }
            // Fires on tab 0 and ignores ActionsDisabled. For another app, the subapp is pushed
            // first and the action is passed along to run after it.
            Action push = () => ViewAction.fire(viewIDorURL, 0, true, true);
            if (State.getState().CurrentAppID.Equals(appID))
            {
                State.getState().Gui.runOnUiThread(push);
            }
            else
            {
                State.getState().Gui.pushSubapp(appID, push);
            }
        }

        public static byte[] getFile(string file)
        {
            return getFile( file, AppModel.CurrentApp.getID());
        }

        /// <summary>
        /// Image names are mapped to their bundled ".i" form before lookup, wherever the extension
        /// appears in the name: "logo.png" becomes "logo.i". Only the four listed spellings are
        /// replaced. Resources are tried newest first, and the first one reporting a non-negative
        /// length supplies the bytes. A null name or no match gives Setup.IMAGE_NOT_FOUND.
        /// </summary>
        public static byte[] getFile(string file, string appID)
        {
            if (file == null) return Setup.IMAGE_NOT_FOUND;
            file = file.Replace(".jpg", ".i");
            file = file.Replace(".png", ".i");
            file = file.Replace(".JPG", ".i");
            file = file.Replace(".PNG", ".i");
            foreach (DatResource res in State.getState().getDatResources(appID))
            {
                int length = res.getFileLength(file);
                if (length < 0)
                    continue; // or length==0 (means file does not exist)

                return res.getFile(file);
            }
            AppModel.log("file not found! " + file);
            return Setup.IMAGE_NOT_FOUND;
        }

        /// <summary>
        /// Returns the newest resource that holds a plist named after the app ID, since a resource
        /// can be listed under an app without carrying that app's plist. Returns null if none does.
        /// </summary>
        public DatResource getDatResource(string appID)
        {
            List<DatResource> list = getDatResources(appID);
            DatResource found = null; // in case a resource for subapp x has a text named y.plist
            foreach (DatResource dat in list)
            {
                if (dat.hasPlist(appID))
                {
                    found = dat;
                    break;
                }
            }
            return found;
        }


        /// <summary>
        /// Returns null with no side effects when no plist exists. Otherwise the new model becomes
        /// AppModel.CurrentApp and sets CurrentAppID before its views are parsed.
        /// </summary>
        public AppModel loadApp(string appID, ProgressReceiver progress = null, bool subapp = false)
        {
            DatResource dat = getDatResource(appID);
            if (dat == null)
            {
                AppModel.log("no resource/plist found for: '" + appID + "'");
                return null;
            }
            Plist plist = dat.getPlist(appID);
            XmlNode plistRoot = plist.getRoot();
            AppModel newModel = new AppModel(plistRoot);
            newModel.IsSubapp = subapp;
            AppModel.CurrentApp = newModel;
            CurrentAppID = newModel.getID();
            string cacheKey = dat.Timestamp.ToString();
            newModel.Settings = new Settings(newModel.getID() + ".settings");
            // Database availability is read once, after storeAbfallDBOutsideOfBundle. It decides
            // for every view and list whether applyItemFilter runs.
            AbfallDB.storeAbfallDBOutsideOfBundle();
            bool dbExists = AbfallDB.dbAvailable();
            List<MenuItemModel> menuItems = new List<MenuItemModel>();
            XmlNode[] children = plistRoot.getChildren();
            // The root's image_stretch attribute, default 250, sets a global Setup value shared by
            // all apps.
            Setup.MAGIC_IMAGE_STRETCH_BORDER = Convert.ToInt32(plistRoot.getAttribute("image_stretch", "250")); // model should do this by itself.
            int child = 0;
            foreach (XmlNode viewNode in children)
            {
                child++;
                if (progress != null)
                {
                    // Progress is the share of root children processed: child 50 of 200 reports
                    // 25.
                    progress.setProgress((int)(child / (float)children.Length * 100));
                }
                // Yields the thread every 20 children so other threads can run during long loads.
                if (child % 20 == 0) System.Threading.Thread.Yield();
                PageModel pageModel = null;
                switch (viewNode.getTagName())
                {
                    case "view":
                        // A view whose auto_action starts with http becomes a web view; any other
                        // view becomes a ViewModel.
                        if (viewNode.hasNonEmptyAttribute("auto_action") && viewNode.getNonEmptyAttribute("auto_action").StartsWith("http"))
                        {
                            pageModel = new WebViewModel(viewNode, viewNode.getNonEmptyAttribute("auto_action"));
                        }
                        else
                        {
                            pageModel = new ViewModel(viewNode, !AbfallDB.isAbfallListing(viewNode));
                            if (dbExists)
                            {
                                AbfallDB.applyItemFilter(pageModel);
                            }
                        }
                        // Category pairs are registered only when both top and sub are present.
                        // Comma lists are paired by position, so top "A,B" with sub "x,y"
                        // registers (A,x) and (B,y). Lists of unequal length are logged and
                        // skipped.
                        if (((ViewModel)pageModel).hasCategoriesTop()
                                && ((ViewModel)pageModel).hasCategoriesSub())
                        {
                            string top = ((ViewModel)pageModel).getCategoriesTop();
                            string sub = ((ViewModel)pageModel).getCategoriesSub();
                            if (top.Contains(","))
                            {
                                string[] vtop = top.Split(',');
                                string[] vsub = sub.Split(',');
                                if (vsub.Length == vtop.Length)
                                {
                                    for (int idx = 0; idx < vtop.Length; idx++)
                                    {
                                        newModel.Categories.put((ViewModel)pageModel, vtop[idx], vsub[idx]);
                                    }

                                }
                                else
                                {
                                    AppModel.log("uneven category info! " + top + "|" + sub);
                                }
                            }
                            else
                            {
                                newModel.Categories.put((ViewModel)pageModel, top, sub);
                            }
                        }
                        break;

                    case "list":
                        pageModel = new ListViewModel(viewNode, null, !AbfallDB.isAbfallListing(viewNode));
                        if (dbExists)
                        {
                            AbfallDB.applyItemFilter(pageModel);
                        }
                        // A listing can carry a hint for the empty case, taken from
                        // not_registered_message.
                        if (AbfallDB.isAbfallListing(viewNode) && viewNode.hasNonEmptyAttribute("not_registered_message"))
                        {
                            ((ListViewModel)pageModel).setEmptyContentHint(viewNode.getAttribute("not_registered_message"));
                        }
                        break;
                    // A special node without a type, or with an unknown type, produces no page. A
                    // bookmarks node is also kept as the app's bookmark model.
                    case "special":
                        if (viewNode.hasNonEmptyAttribute("type"))
                        {
                            switch (viewNode.getNonEmptyAttribute("type"))
                            {
                                case "listing":
                                    pageModel = new SpecialListViewModel(viewNode);
                                    break;
                                case "nearme":
                                    pageModel = new SpecialViewModel(viewNode);
                                    break;
                                case "news":
                                    pageModel = new SpecialViewModel(viewNode);
                                    break;
                                case "bookmarks":
                                    newModel.BookmarkModel = new BookmarkListViewModel(viewNode);
                                    pageModel = newModel.BookmarkModel;
                                    break;
                            }
                        }
                        break;
                    case "gallery":
                        pageModel = new GalleryViewModel(viewNode);
                        break;
                    default:
                        break;
                }

                // Disabled models are dropped entirely. Enabled ones without an ID are not
                // registered as views but still contribute menu items.
                if (pageModel != null && pageModel.isEnabled())
                {
                    if (pageModel.getID() != null)
                    {
                        newModel.addView(pageModel.getID(), pageModel);
                    }
                    pageModel.ExtraEmailOption = ExtraEmailOption.create(pageModel);
                    // maintain menu
                    MenuItemModel menuItem = pageModel.getMenuItem();
                    if (menuItem != null)
                    {
                        AppModel.log("menu item: " + menuItem.getName());
                        menuItems.Add(menuItem);
                    }
                }
            }
            // A view with this reserved ID maps images: each content's orig_image is recorded with
            // the image that replaces it.
            PageModel replacements = newModel.lookupView("##imagereplacements##");
            if (replacements != null && replacements is ViewModel)
            { // build replacement repository
                foreach (BlockModel b in ((ViewModel)replacements).getBlocks())
                {
                    foreach (ContentModel c in b.getContents())
                    {
                        newModel.addImageReplacement(c.getNode().getAttribute("orig_image"), c.getNode().getAttribute("image"));
                    }
                }
            }
            // Menu order follows the order of the root's children.
            newModel.MenuItems = menuItems.ToArray();
            // internal pages
            string settingsPageID = appID + "_SETTINGS";
            // Each app gets an internal settings page whose ID is the app ID plus "_SETTINGS",
            // such as "abc_SETTINGS".
            newModel.addView(settingsPageID, new SettingsPageModel(settingsPageID));

            // Bookmarks are reset only after all views are registered.
            if (newModel.BookmarkModel != null)
                newModel.BookmarkModel.resetBookmarkListViewModel();

            return newModel;
        }

        // returns true after triggering, false if no update occurred/triggered.
        public bool checkAndTriggerAutoUpdate()
        {
            // The initial flag and interval apply until an update has been recorded, the regular
            // ones after that. A zero initial interval falls back to the regular interval.
            bool installUpdate = AppModel.CurrentApp.getInitialAutoUpdate();
            bool nowUpdate = AppModel.CurrentApp.getAutoUpdate();
            int intervalHours = AppModel.CurrentApp.getAutoUpdateIntervalHours();
            int intervalHoursInitial = AppModel.CurrentApp.getInitialAutoUpdateIntervalHours();
            if (intervalHoursInitial == 0) intervalHoursInitial = intervalHours;
            // Returns before touching any stored time only when no interval and no forced flag is
            // set.
            if (intervalHours <= 0 && intervalHoursInitial <= 0 && !installUpdate && !nowUpdate)
                return false;

            // Times are kept in the "autoupdate" settings as DateTime.ToBinary strings. On the
            // first check the install time is recorded as now and stored at the end.
            var date = new Settings("autoupdate").load();
            var now = DateTime.UtcNow;
            var installtime = date.ContainsKey("installtime") ? DateTime.FromBinary(Convert.ToInt64(date["installtime"])) : now;
            var lastupdate = date.ContainsKey("lastupdate") ? DateTime.FromBinary(Convert.ToInt64(date["lastupdate"])) : installtime;

            // install time
            if (!date.ContainsKey("installtime"))
            {
                date["installtime"] = installtime.ToBinary().ToString();
            }

            bool update = false;

            // "First time" means no last update is stored, so an update has never been recorded.
            if (!date.ContainsKey("lastupdate"))
            {
                // first time
                if (installUpdate)
                {
                    update = true;
                }
                else
                {
                    if (intervalHoursInitial > 0)
                    {
                        // Hours are truncated and must strictly exceed the interval. With 24
                        // hours, an install 24.9 hours ago gives 24 and no update; 25 hours gives
                        // an update.
                        int hoursPassed = (int)now.Subtract(installtime).TotalHours;
                        if (hoursPassed > intervalHoursInitial)
                        {
                            update = true;
                        }
                    }
                }
            }
            else
            {
                // the n-th time
                if (nowUpdate)
                {
                    update = true;
                }
                else
                {

                    // Later checks measure from the last recorded update instead of the install
                    // time.
                    if (intervalHours > 0)
                    {
                        int hoursPassed = (int)now.Subtract(lastupdate).TotalHours;
                        if (hoursPassed > intervalHours)
                        {
                            update = true;
                        }
                    }
                }
            }
            if (update)
            {
                // Updates the current app without the up-to-date message and records the time. The
                // settings are stored either way, so a new install time persists.
                ViewAction.updateAction(CurrentAppID, false, false);
                lastupdate = now;
                date["lastupdate"] = lastupdate.ToBinary().ToString();
            }
            new Settings("autoupdate").store(date);
            return update;
        }

        /// <summary>
        /// fine tune the xml to open the correct subapp with information from the parents page model.
        /// loactions can be added to nearthis:// or map:// , the latter is used for geotweening or geo images.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="pageModel"></param>
        public static void rewriteActionAttributes(XmlNode node, PageModel pageModel)
        {
            // Rewrites up to three action attributes in place, so fire can route them with the
            // parent page's context.
            if (node == null) return;
            String[] attrs ={ "action_target", "header_action_target", "header_detail_button_action_target"};

            foreach (String attr in attrs)
            {
                if (node.hasNonEmptyAttribute(attr))
                {
                    String actiontarget = node.getNonEmptyAttribute(attr);
                    if (actiontarget.StartsWith("nearthis://") && node.getAttribute("###NEARTHIS_MODIFIED###", "0").Equals("0"))
                    {
                        node.putAttribute("###NEARTHIS_MODIFIED###", "1");
                        if (pageModel != null && pageModel.hasPoint())
                        {
                            // nearthis://48.0002342,13.445333444,PARENT_VIEW_ID,TARGET_VIEW_ID
                            actiontarget = actiontarget.Substring("nearthis://".Length);
                            var point = pageModel.getPoint();
                            actiontarget = "nearthis://" + Convert.ToString(point.Latitude, nfi) + "," + Convert.ToString(point.Longitude, nfi)
                                + "," + pageModel.getID() + "," + actiontarget;
                        }
                        else
                        {
                            AppModel.log("nearthis:// fail because view has no location or unknown parent! ");
                            actiontarget = string.Empty; //disable
                        }
                        node.putAttribute(attr, actiontarget);
                    }
                    if (actiontarget.StartsWith("map://") && node.getAttribute("###MAP_MODIFIED###", "0").Equals("0"))
                    {
                        node.putAttribute("###MAP_MODIFIED###", "1");
                        if (pageModel != null)
                        {
                            actiontarget = actiontarget + "#" + pageModel.getID();
                        }
                        else
                        {
                            AppModel.log("map:// fail because view has no known parent! ");
                            actiontarget = string.Empty; //disable
                        }
                        node.putAttribute(attr, actiontarget);
                    }
                    // Bookmark targets get ":" and the parent ID appended, which fire splits on
                    // ':'. The stored result no longer equals the plain target, so a later call
                    // leaves it alone.
                    if (actiontarget.Equals(AppModel.CurrentApp.getID() + "_set_bookmark"))
                    {
                        if (pageModel != null)
                        {
                            node.putAttribute(attr, actiontarget + ":" + pageModel.getID());
                        }
                        else
                        {
                            AppModel.log("map:// fail because view has no known parent! ");
                            actiontarget = string.Empty; //disable
                        }
                    }
                    
                    if (actiontarget.StartsWith("http://") || actiontarget.StartsWith("https://"))
                    {
                        if (pageModel != null)
                        {
                            node.putAttribute(attr, "web://" + pageModel.getID() + "###" + actiontarget);
                        }
                        else
                        {
                            AppModel.log("map:// fail because view has no known parent! ");
                            actiontarget = string.Empty; //disable
                        }
                    }

                }
            }
        }
    }
}
