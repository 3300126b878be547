/*
 * Keeps one stack of page controllers per tab, builds the Android view for each page model and
 * tells the main activity which view to display. reload gives every menu item a one-entry stack
 * and selects a tab. showModel pushes onto a stack, and popModel and popToRoot remove from it;
 * when the affected tab is the active one, each posts doShowModelOfCurrentTab to swap the
 * displayed view. viewForModel turns a model into a view, or starts a separate activity and
 * returns null, in which case nothing is pushed. pushSubapp and popSubapp load an app on a
 * background task, then rebuild all tabs on the UI thread.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Locations;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;
using System.Threading.Tasks;
using shared_base;
using Java.Lang;
using MapDemo;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Net;

namespace dradavex.android
{
    public class GUI : GuiBase
    {
        // holds the gui stacks (tabs and their viewstack)
        Dictionary<int, List<GuiViewController>> views = new Dictionary<int, List<GuiViewController>>();
        /// <summary>
        /// Bound to the looper of the thread that constructs this GUI; it is used only to defer
        /// view swaps by 10 ms after a stack change.
        /// </summary>
        Handler handler = new Handler();

        public GUI(bool markNewsTab = false)
        {
            // Tabs are built at construction. When markNewsTab is true, the first news tab is
            // selected instead of tab 0.
            reload(false, markNewsTab);
        }

        private void reload(bool animate, bool markNewsTab = false)
        {
            // Discards every existing stack, so pages pushed earlier in any tab are lost when the
            // app is reloaded.
            views.Clear();
            
            // Makes the activity rebuild its options menu for the newly loaded app.
            MainActivity.CURRENT.InvalidateOptionsMenu();

            AppModel appModel = AppModel.CurrentApp;
            MainActivity.CURRENT.resetTabs();

            int tabIndex = 0;
            // Tab index i always matches MenuItems[i], and each stack starts with exactly that
            // item's root page.
            foreach (MenuItemModel menuItem in appModel.MenuItems)
            {
                MainActivity.CURRENT.MenuItems.Add (menuItem.getName());
                views[tabIndex] = new List<GuiViewController>();
                views[tabIndex].Add(new GuiViewController(menuItem.Page));
                tabIndex++;
            }

            // Set to -1 so that the selectTab call below always sees a change and installs the
            // view, even when the chosen index equals the previous one.
            State.getState().CurrentlyActiveTab = -1;

            int tabToSelect = 0;
            // Example: items [A, News, B] give tabToSelect 1. If no item is a news item, it stays
            // 0.
            if( markNewsTab ) {
                //find the news tab
                int i = 0;
                foreach( MenuItemModel menuItem in appModel.MenuItems ) {
                    if( menuItem.IsNewsItem ) {
                        tabToSelect = i;
                        break;
                    }
                    i++;
                }
            }

            selectTab(tabToSelect);
        }
        
        public void showModel(PageModel model)
        {
            showModel(model, State.getState().CurrentlyActiveTab);
        }
        
        public void showModel(PageModel model, int tab)
        {
            // An unknown tab index gets an empty stack instead of failing.
            if(!views.ContainsKey(tab))
                views[tab] = new List<GuiViewController>();
            PageModel prevModel = peekModel(tab);
            // When the covered page is exactly a SpecialListViewModel, its POI filter and override
            // flag carry over to the new page.
            if(model != null && prevModel != null && prevModel.GetType() == typeof(SpecialListViewModel)) {
                model.setPoiFilter(prevModel.getPoiFilter(), prevModel.overrideOtherPoiFilters());
            }
            GuiViewController viewController = new GuiViewController(model);
            // Building the view here decides whether the push happens. Compass, gallery and map
            // models open their own activity, return null and are never added to the stack.
            if(viewController.getGuiView(this) == null) {
                return;
            }

            views[tab].Add(viewController);

            // Only the active tab is redrawn. A push onto another tab becomes visible when
            // selectTab switches to it.
            if(tab == State.getState ().CurrentlyActiveTab) {
                // The callback reads the active tab when it runs, not the tab captured here.
                handler.PostDelayed (delegate {
                    doShowModelOfCurrentTab (null);
                }, 10);
            }
        }

        public void replaceModel(PageModel model, int tab, bool forwardAnimation)
        {
        }

        public PageModel peekModel(int tab)
        {
            // Returns null for an empty stack; otherwise it returns the model on top.
            if(views[tab] == null || views[tab].Count == 0)
                return null;
            return (views[tab][views[tab].Count - 1]).Model;
        }

        public int modelCount(int tab)
        {
            // Returns 0 for a tab that has no stack.
            return views.ContainsKey(tab) ? views[tab].Count : 0;
        }

        public int popModel(int tab)
        {
            int size = views.ContainsKey (tab) ? views [tab].Count : 0;
            // The root page is never removed. Example: a stack of 3 drops its top and returns 2,
            // while a stack of 1 is unchanged and returns 1.
            if (size > 1) {
                PageModel prevModel = peekModel (tab);
                // Only a model whose runtime type is exactly ViewModel, not a subclass, has its
                // POI filter cleared before removal.
                if (prevModel != null && prevModel.GetType () == typeof(ViewModel))
                    prevModel.setPoiFilter (null, false);
                // The removed controller is passed on so that its view gets freed when the display
                // is updated.
                GuiViewController old = views [tab] [views [tab].Count - 1];
                views [tab].RemoveAt (views [tab].Count - 1);
                if(tab == State.getState ().CurrentlyActiveTab) {
                    handler.PostDelayed (delegate {
                        doShowModelOfCurrentTab (old);
                    }, 10);
                }
                size--;
            }
            return size;
        }

        public void popToRoot(int tab)
        {
            if( views.ContainsKey(tab) && views[tab].Count > 1) {
                PageModel prevModel = peekModel(tab);
                if(prevModel != null && prevModel.GetType() == typeof(ViewModel))
                    prevModel.setPoiFilter(null, false);
                GuiViewController old = views[tab][views[tab].Count - 1];
                // Keeps only index 0. Example: 4 entries lose the top 3, but only the topmost
                // controller is handed on as previous.
                views[tab].RemoveRange(1, views[tab].Count - 1);
                if(tab == State.getState().CurrentlyActiveTab) {
                    handler.PostDelayed (delegate {
                        doShowModelOfCurrentTab (old);
                    }, 10);
                }
            }
        }

        private void doShowModelOfCurrentTab (GuiViewController previous)
        {
            int tab = State.getState().CurrentlyActiveTab;

            // Shows the top page of the active tab, creating its view if hidden() dropped it
            // earlier.
            MainActivity.CURRENT.doSetGuiViewImmediately(views[tab][views[tab].Count - 1].getGuiView(this));

            bool hidden = false;
            // Every controller below the top, plus the popped one, drops its view. These views are
            // rebuilt through getGuiView when the page returns to the top.
            for (int i = 0; i < views[tab].Count - 1; i++) {
                hidden |= views [tab] [i].hidden ();
            }
            if (previous != null) {
                hidden |= previous.hidden ();
            }

            // Collection is triggered on the .NET and Java sides only when at least one view was
            // actually freed.
            if (hidden) {
                GC.Collect (0);
                Java.Lang.JavaSystem.Gc ();
            }
                
            UpdateChecker.triggerUpdateDialogIfAvailable();
        }

        public void runOnUiThread(Action d) {
            // A null action is ignored.
            if (d != null) {
                MainActivity.CURRENT.RunOnUiThread (d);
            }
        }

        public void selectTab(int tab)
        {
            // Does nothing when the tab is already active. Unlike doShowModelOfCurrentTab, it does
            // not free the views lower in the stack.
            if (State.getState().CurrentlyActiveTab != tab)
            {
                State.getState().CurrentlyActiveTab = tab;
                MainActivity.CURRENT.doSetGuiViewImmediately(views[tab][views[tab].Count - 1].getGuiView(this));
            }
        }

        public void pushSubapp (string subappID) {
            pushSubapp (subappID, null);
        }

        public void pushSubapp (string subappID, Action runWhenDone) {
            // Actions stay disabled and the progress dialog stays up until the UI-thread block has
            // run reload.
            ViewAction.ActionsDisabled = true;
            ProgressDialog.show(Strings.getString("subapp.loading"), false, null);
            Task task = new Task(delegate {
                State.getState().loadApp(subappID, new DefaultProgressReceiver(), true);
                runOnUiThread(delegate {
                    reload(true);
                    MainActivity.CURRENT.homeAsUpEnable(true);
                    ProgressDialog.hide(null, false);
                    ViewAction.ActionsDisabled = false;
                    if (runWhenDone != null) {
                        // Posted again, so it runs after the rebuilt tabs are installed and the
                        // current UI callback has finished.
                        runOnUiThread(runWhenDone);
                    }
                });
            });
            task.Start ();
        }

        public void popSubapp () {
            ViewAction.ActionsDisabled = true;
            ProgressDialog.show(Strings.getString("subapp.loading"), true, null);
            Task task = new Task(delegate {
                // Returns to the base app without a progress receiver and turns off the home-as-up
                // button.
                State.getState().loadApp(State.getState().BaseAppID, null, false);
                runOnUiThread(delegate {
                    reload(true);
                    MainActivity.CURRENT.homeAsUpEnable(false);
                    ProgressDialog.hide(null, false);
                    ViewAction.ActionsDisabled = false;
                });
            });
            task.Start ();
        }

        public GuiView viewForModel(PageModel model)
        {
            // The checks run in order. A compass model starts its own activity, receiving only the
            // model ID, and null tells showModel not to push anything.
            if (model is CompassModel) {
                ViewAction.disableActionsFor(2000);
                Intent intent = new Intent();
                intent.PutExtra(CompassActivity.COMPASS_ID_KEY, model.getID());
                intent.SetClass(MainActivity.CURRENT, typeof(CompassActivity));
                MainActivity.CURRENT.StartActivity(intent);
                return null;
            }
            else if( model is SpecialViewModel && ((SpecialViewModel)model).isNearme())
            {
                SpecialViewModel svm = model as SpecialViewModel;
                // getFind 0 replaces the model with a point list around the current location.
                // Values 1 and 3 get ApNearmeView. Any other value keeps the original model and
                // falls through to the checks below.
                switch(svm.getFind())
                {
                case 0:
                    model = new PointListViewModel(svm.getNode(), State.CurrentLocation);
                    ((PointListViewModel)model).setEmptyContentHint(Strings.getString("nearme.nofind.unknown.location"));
                    break;
                case 1:
                    return new ApNearmeView(svm);
                case 2:
                    break;
                case 3:
                    return new ApNearmeView(svm);
                }
            }
            if (model is SpecialViewModel && ((SpecialViewModel)model).isNews()) {
                return new TeltatiaNews (model as SpecialViewModel);
            }
            if (model is SpecialListViewModel && ((SpecialListViewModel)model).isMap()){
                // A map-style list is converted and then goes through the remaining type checks
                // like any other model.
                model = ((SpecialListViewModel)model).asMapModel();
            }
            if (model is WebViewModel) {
                return new ApWebView (model as WebViewModel);
            }
            else if(model is ListViewModel)
            {
                ListViewModel m = model as ListViewModel;
                if (m.isGrid()) {
                    return new ApGridView(model as ListViewModel);
                } else {
                    return new ApListView(model as ListViewModel);
                }
            }
            else if(model is ViewModel)
            {
                return new ApPlainView(model as ViewModel);
            }
            else if (model is GalleryViewModel) {
                ViewAction.disableActionsFor(2000);
                Intent intent = new Intent();
                intent.PutExtra(GalleryActivity.GALLERY_ID_KEY, model.getID());
                intent.SetClass(MainActivity.CURRENT, typeof(GalleryActivity));
                MainActivity.CURRENT.StartActivity(intent);
                return null;
            }
            else if (model is MapModel) {
                ViewAction.disableActionsFor(2000);
                MapModel m = (MapModel) model;
                // With two or more route points, only the first and last are passed to an external
                // view intent, as start and destination. Invariant formatting keeps a dot as the
                // decimal separator (48.5, not "48,5"), because a comma already separates latitude
                // from longitude.
                if (m.Route != null && m.Route.Length >= 2) {
                    var nativeMapInvocationIntent = new Intent (Intent.ActionView, Android.Net.Uri.Parse("http://maps.google.com/maps?" +
                        "saddr=" + m.Route [0].Latitude.ToString (System.Globalization.CultureInfo.InvariantCulture.NumberFormat) + "," + m.Route [0].Longitude.ToString (System.Globalization.CultureInfo.InvariantCulture.NumberFormat) +
                        "&daddr=" + m.Route [m.Route.Length - 1].Latitude.ToString (System.Globalization.CultureInfo.InvariantCulture.NumberFormat) + "," + m.Route [m.Route.Length - 1].Longitude.ToString (System.Globalization.CultureInfo.InvariantCulture.NumberFormat)));
                    MainActivity.CURRENT.StartActivity (nativeMapInvocationIntent);
                } else {
                    if (MainActivity.CURRENT.PlayServicesAvailable) {
                        var mapActivityIntent = new Intent ();
                        // The model is handed to MapsActivity through a static field, not through
                        // intent extras.
                        MapsActivity.Model = m;
                        mapActivityIntent.SetClass (MainActivity.CURRENT, typeof(MapsActivity));
                        MainActivity.CURRENT.StartActivityForResult (mapActivityIntent, MapsActivity.MAPS_ACTIVITY_REQUEST_CODE);
                    } else {
                        shared_base.Toast.toast(Strings.getString("google.play.services.not.avilable"), true);
                    }
                }
                return null;
            }
            // Any other model gets a plain GuiView.
            return new GuiView(model);
        }
    }
} // namespace
