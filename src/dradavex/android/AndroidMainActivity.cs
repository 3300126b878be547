/*
 * Hosts the app's main Android screen. OnCreate registers lifecycle tracking and reads a push flag
 * or custom-scheme link from the intent; the first time it becomes State.DradavexApp, it calls
 * loadDradavexApp. That method clears State, shows a splash and loads state on a background task,
 * then posts showUI, which builds the GUI and opens any deferred link. OnPrepareOptionsMenu builds
 * the action-bar tabs once from MenuItems and adds toolbar items from the current GuiView.
 * MyMenuListener and MyActionListener pass tab and menu clicks on to the GUI or to toolbar
 * actions.
 */
using System;
using shared_base;
using System.Collections.Generic;
using Android.Widget;
using Android.OS;
using Android.Content;
using Android.App;
using System.Threading.Tasks;
using Android.Views;
using Android.Graphics;
using Android.Locations;
using Android.Gms.Common;
using ZXing.Mobile;
using Android.Runtime;

namespace dradavex.android
{
	[IntentFilter (new[] { Intent.ActionView },
		Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
		DataScheme = "apbad.sollevan")]
	public class MainActivity: Activity, DradavexApp
	{
		// Tab titles; resetTabs and loadDradavexApp clear them together with TabsSetup, so the
		// next OnPrepareOptionsMenu rebuilds the tabs.
		private List<string> _MenuItems = new List<string> ();
		// The last activity that passed OnCreate; the listeners and the back-key dialog reach the
		// activity through it.
		public static MainActivity CURRENT;

		// True once tabs have been added, so invalidating the menu again does not add duplicate
		// tabs.
		bool TabsSetup;
		bool started;
		// Set in OnCreate when the launch intent carries the push flag, and passed to the GUI
		// constructor in showUI.
		bool initiallySelectedTabShouldBeNews;

		public ActivityLifecycleCallbacks ActivityLifecycleCallbacks { get; private set; }

		public static global::Android.App.Application ApplicationInstance { get; private set; }

		public List<string> MenuItems {
			get {
				return _MenuItems;
			}
		}

		public bool PlayServicesAvailable { get; private set; }

		public PlayLocation PlayLocation { get; private set; }

		private GuiView CurrentGuiView { get; set; }

		// While true, tab select and reselect callbacks do nothing, so tabs added or selected
		// during a menu rebuild fire no GUI actions; OnPrepareOptionsMenu sets it back to false.
		public bool DoNotFireActionDuringOptionsMenuSetup { get; set; }

		public void loadDradavexApp ()
		{
			// Read before clearState, so the menu is invalidated only when there was a loaded
			// state to tear down.
			bool stateLoaded = State.stateLoaded ();
			// restart
			State.clearState ();
			MenuItems.Clear ();
			TabsSetup = false;
			if (stateLoaded) {
				InvalidateOptionsMenu ();
			}

			AndroidSplash splashView = new AndroidSplash (this);
			SetContentView (splashView);
			// State.getState is handed the splash view and runs off the UI thread, so the splash
			// stays responsive while loading.
			new Task (() => {
				try {
					// android min 10 millis (spinner)
					int minimumSplashTime = 10;
					long startLoad = DateTime.UtcNow.Ticks;
					State.getState (splashView);
					long loadComplete = DateTime.UtcNow.Ticks;
					long loadMillis = (loadComplete - startLoad) / TimeSpan.TicksPerMillisecond;
					long requiredMillis = AppModel.CurrentApp.getMinimumSplashTime ();
					// Example: required 3000 ms with a load of 1200 ms waits 1800 ms; a load of
					// 4000 ms gives max(10, -1000) = 10; a required time of 0 or less always gives
					// 10.
					long remainingSplashTime = requiredMillis <= 0 ? minimumSplashTime : Math.Max (minimumSplashTime, requiredMillis - loadMillis);
					AppModel.log ("loadMillis: " + loadMillis + " remainingSplashTime: " + remainingSplashTime);
					// The lambda is posted to the splash view, so it runs on the UI thread, which
					// showUI needs to change views.
					splashView.PostDelayed (() => {
						showUI (splashView);
						bool updating = State.getState ().checkAndTriggerAutoUpdate ();
						// The update checker starts only when no automatic update was triggered.
						if (!updating) {
							new UpdateChecker ().begin ();
						}
					}, remainingSplashTime);

				} catch (Exception e) {
					AppModel.log ("dradavex error: " + e.GetType ().ToString ());
					AppModel.log ("dradavex error: " + e.Message);
					AppModel.log ("dradavex error: " + e.StackTrace);
					// Any exception thrown while loading is logged and then ends the process with
					// exit code 1.
					Java.Lang.JavaSystem.Exit (1);
				}
			}).Start ();
		}

		void showUI (AndroidSplash toBeDisposed)
		{
			AppModel.log ("show ui");
			GUI gui = new GUI (initiallySelectedTabShouldBeNews);
			State.getState ().Gui = gui;
			if (toBeDisposed != null) {
				toBeDisposed.Dispose ();
				toBeDisposed = null;
			}
			InvalidateOptionsMenu ();

			PushSupport.initialize ();
			GuiView.TEXT_MARGIN = AppModel.CurrentApp.getTextMarginAndroid (GuiView.TEXT_MARGIN_DEFAULT);
			GuiView.WIDE_TEXT_MARGIN = AppModel.CurrentApp.getTextMarginWideAndroid (GuiView.WIDE_TEXT_MARGIN_DEFAULT);

			// A link that arrived before state was loaded is opened once and cleared, so it is not
			// replayed the next time the UI is shown.
			if (State.InitialViewAfterStartup != null) {
				string viewID = State.InitialViewAfterStartup;
				State.InitialViewAfterStartup = null;
				State.openCustomUrl (viewID);
			} else {
				if (Setup.DEV_APP) {
					shared_base.Toast.toast ("TestApp: " + Setup.BUILD_TAG, false);
				}
			}
		}

		public void doSetGuiViewImmediately (GuiView view)
		{
			CurrentGuiView = view;
			SetContentView (view);
			// The flag is set before InvalidateOptionsMenu, so rebuilding the menu for the new
			// view fires no tab actions.
			DoNotFireActionDuringOptionsMenuSetup = true;
			InvalidateOptionsMenu ();
			view.doRequestProperFocus ();
		}

		public override bool OnMenuItemSelected (int featureId, IMenuItem item)
		{
			int itemId = item.ItemId;
			// The Up button only pops a subapp; in every other case the base handling applies.
			if (itemId == global::Android.Resource.Id.Home) {
				if (AppModel.CurrentApp != null) {
					if (AppModel.CurrentApp.IsSubapp) {
						State.getState ().Gui.popSubapp ();
						return true;
					}
				}
			}
			return base.OnMenuItemSelected (featureId, item);
		}

		public override bool OnKeyDown (Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back) {
				// Back pops one model from the active tab. The exit dialog appears only if
				// popModel returns 1 and the tab held exactly one model before the call; answering
				// yes clears state and finishes. The key is consumed in every case, even while a
				// progress dialog is visible.
				if (!shared_base.ProgressDialog.Visible && State.getState () != null && State.getState ().Gui != null) {
					int tabIndex = State.getState ().CurrentlyActiveTab;
					GuiBase guib = State.getState ().Gui;
					int size = guib.modelCount (tabIndex);
					int popped = guib.popModel (tabIndex);
					if (popped == 1) {
						if (size == 1) {
							SimpleDialog.showYesNoDialog (Strings.getString ("android.background.app"), (res) => {
								if (res) {
									State.clearState ();
									CURRENT.Finish ();
								}
							});
						}
					}
				}
				return true;
			}
			return base.OnKeyDown (keyCode, e);
		}

		public override bool OnPrepareOptionsMenu (IMenu menu)
		{
			// Before state is loaded, the menu and all tabs are emptied.
			if (!State.stateLoaded ()) {
				menu.Clear ();
				if (ActionBar != null) {
					ActionBar.RemoveAllTabs ();
				}
				return base.OnPrepareOptionsMenu (menu);
			}

			int currentlyActiveTab = State.getState ().CurrentlyActiveTab;

			//add tabs
			if (!TabsSetup && MenuItems.Count > 0) {
				TabsSetup = true;
				for (int i = 0; i < MenuItems.Count; i++) {
					using (var tab = ActionBar.NewTab ()) {
						tab.SetText (MenuItems [i]);
						tab.SetTabListener (new MyMenuListener (i));
						AppModel.log ("i " + i + " " + (i == currentlyActiveTab));
						ActionBar.AddTab (tab, i, i == currentlyActiveTab);
					}
				}
			}
			menu.Clear ();
			// The exit item uses id 2000. Toolbar items get ids from 1000 upward in this order:
			// search, the view's items, then the dev item. For example, search plus two items
			// gives 1000, 1001 and 1002.
			using (var itm = menu.Add (0, 2000, 0, Strings.getString ("menu.exit"))) {
				itm.SetOnMenuItemClickListener (new MyMenuListener (MyMenuListener.EXIT));
				itm.SetShowAsAction (ShowAsAction.Never);
			}

			DoNotFireActionDuringOptionsMenuSetup = false;

			if (CurrentGuiView != null) {
				int count = 0;
				if (CurrentGuiView.SearchViewWrapper != null) {
					// The search item's own action is empty; searching works through the
					// SearchView set as its action view.
					ToolbarItem searchItem = new ToolbarItem (ToolbarItemKind.SEARCH, () => {
					});
					using (var searchMenuItem = menu.Add (0, count + 1000, 0, string.Empty)) {
						searchMenuItem.SetIcon (searchItem.DrawableID);
						searchMenuItem.SetOnMenuItemClickListener (new MyActionListener (searchItem));
						searchMenuItem.SetShowAsAction (ShowAsAction.CollapseActionView | ShowAsAction.Always);
						searchMenuItem.SetActionView (CurrentGuiView.SearchViewWrapper.SearchView);
						count++;
					}
				}
				foreach (var item in CurrentGuiView.ToolbarItems) {
					using (var itm = menu.Add (0, count + 1000, 0, string.Empty)) {
						itm.SetIcon (item.DrawableID);
						itm.SetOnMenuItemClickListener (new MyActionListener (item));
						itm.SetShowAsAction (ShowAsAction.Always);
						count++;
					}
				}
				if (Setup.DEV_APP) {
					ToolbarItem devappItem = new ToolbarItem (ToolbarItemKind.DEVAPP, () => {
						ViewAction.pushDevappController ();
					});
					using (var devappMenuItem = menu.Add (0, count + 1000, 0, string.Empty)) {
						devappMenuItem.SetIcon (devappItem.DrawableID);
						devappMenuItem.SetOnMenuItemClickListener (new MyActionListener (devappItem));
						devappMenuItem.SetShowAsAction (ShowAsAction.Always);
						count++;
					}
				}
			}
			return base.OnPrepareOptionsMenu (menu);
		}

		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult (requestCode, resultCode, data);
			// Only results with Result.Ok are acted on, and each follow-up runs on the UI thread.
			switch (requestCode) {
			case MapsActivity.MAPS_ACTIVITY_REQUEST_CODE: // SELECT POINT OF INTEREST ACTIVITY REQUEST CODE
				if (resultCode == Result.Ok) {
					String nextViewID = data.GetStringExtra (MapsActivity.MAPS_ACTIVITY_NEXT_VIEW);
					if (nextViewID != null) {
						RunOnUiThread (() => {
							ViewAction.fire (nextViewID, true);
						});
					}
				}
				break;
			case TeltatiaImageEmail.ACTIVITY_REQUEST_CODE_IMAGE_TAKE: // TAKE IMAGE ACTION CODE
				if (resultCode == Result.Ok) {
					RunOnUiThread (() => {
						TeltatiaImageEmail.latestImageTakeTargetCallback ();
					});
				}
				break;
			case TeltatiaImageEmail.ACTIVITY_REQUEST_CODE_IMAGE_SELECT: // SELECT IMAGE ACTION CODE
				if (resultCode == Result.Ok) {
					RunOnUiThread (() => {
						TeltatiaImageEmail.latestImageSelectTargetCallback (data.Data);
					});
				}
				break;
			// The scan result's "viewid" extra is fired as a view; if no view is set, the user
			// sees an unknown-code toast.
			case 2235: // SCANNING CODE
				if (resultCode == Result.Ok) {
					String viewID = data.GetStringExtra ("viewid");
					if (viewID != null) {
						RunOnUiThread (() => {
							bool viewSet = ViewAction.fire (viewID, true);
							if (!viewSet) {
								shared_base.Toast.toast (Strings.getString ("scanner.code.unknown"), false);
							}
						});
					}
				}
				break;
			default:
				break;
			}
		}

		protected override void OnRestart ()
		{
			AppModel.log ("on restart");
			started = true;
			base.OnRestart ();
		}

		protected override void OnStart ()
		{
			base.OnStart ();
			started = true;
			if (PlayLocation != null) {
				PlayLocation.start ();
			}
		}

		protected override void OnStop ()
		{
			AppModel.log ("on stop");
			if (PlayLocation != null) {
				PlayLocation.stop ();
			}
			started = false;
			base.OnStop ();
		}

		protected override void OnPause ()
		{
			base.OnPause ();
			if (PlayLocation != null) {
				// Location updates stop on both pause and stop; OnStart and OnResume restart them.
				PlayLocation.stop ();
			}
		}

		static bool customSchemeHandling (Intent intent)
		{
			// The expected scheme is "ap" followed by the app id with underscores as dots, as the
			// intent filter declares and State.openCustomUrl strips.
			string scheme = "ap" + Setup.APP_ID.Replace ("_", ".");
			// string.Equals compares ordinally, so the scheme must match exactly, including case.
			if (intent != null && intent.Data != null && intent.Data.Scheme.Equals (scheme)) {
				// A '+' is turned into a space before unescaping, so "a+b%20c" becomes "a b c".
				string text = Uri.UnescapeDataString (intent.Data.ToString ().Replace ('+', ' '));
				// The link is opened at once if state is loaded; otherwise showUI opens it after
				// startup.
				if (State.stateLoaded ()) {
					State.openCustomUrl (text);
				} else {
					State.InitialViewAfterStartup = text;
				}
				return true;
			}
			return false;
		}

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			MainActivity.ApplicationInstance = this.Application;
			ActivityLifecycleCallbacks = new ActivityLifecycleCallbacks ();
			Application.RegisterActivityLifecycleCallbacks (ActivityLifecycleCallbacks);
			// A launch from a push notification selects the news tab and skips custom-scheme
			// handling for that intent.
			if (Intent != null && Intent.GetStringExtra ("PUSH_NOTIFICATION") != null && Intent.GetStringExtra ("PUSH_NOTIFICATION").Equals ("yes")) {
				initiallySelectedTabShouldBeNews = true;
			} else {
				customSchemeHandling (this.Intent);
			}

			// The window feature has to be requested before any content view is set, and
			// loadDradavexApp sets one.
			RequestWindowFeature (WindowFeatures.ActionBar);

			Window.AddFlags (WindowManagerFlags.KeepScreenOn);
			CURRENT = this;

			PlayServicesAvailable = checkPlayServices ();

			if (PlayServicesAvailable) {
				PlayLocation = new PlayLocation (this, false);
			}

			// Setup and loading run only when this instance is not already the registered app, so
			// the same instance does not load twice.
			if (shared_base.State.DradavexApp != this) {
				shared_base.State.DradavexApp = this;

				// Unhandled exceptions are only logged, by their type name.
				AppDomain.CurrentDomain.UnhandledException += (sender, args) => {
					global::Android.Util.Log.Debug ("dradavex ", args.ExceptionObject.GetType ().ToString ());
				};

				ActionBar.SetDisplayHomeAsUpEnabled (false);
				ActionBar.NavigationMode = ActionBarNavigationMode.Tabs;

				loadDradavexApp ();
			}
		}

		public void homeAsUpEnable (bool enable)
		{
			ActionBar.SetDisplayHomeAsUpEnabled (enable);
		}

		// GUI.reload (also for a subapp pushed or popped) hands its menu items to new tabs.
		public void resetTabs ()
		{
			MenuItems.Clear ();
			TabsSetup = false;
			ActionBar.RemoveAllTabs ();
		}

		protected override void OnNewIntent (Intent intent)
		{
			base.OnNewIntent (intent);
			customSchemeHandling (intent);
		}

		protected override void OnResume ()
		{
			AppModel.log ("on resume");
			base.OnResume ();
			// Play services are checked again on each resume, which can show the resolution dialog
			// again.
			PlayServicesAvailable = checkPlayServices ();
			if (PlayLocation != null) {
				PlayLocation.start ();
			}
			GC.Collect ();
		}

		protected override void OnDestroy ()
		{
			AppModel.log ("on destroy");
			// Unregisters the callbacks registered in OnCreate.
			Application.UnregisterActivityLifecycleCallbacks (ActivityLifecycleCallbacks);
			base.OnDestroy ();
		}

		// The handler reads the location and updates State on the UI thread, with an altitude of
		// 0.
		public void HandleLocationChanged (object sender, LocationChangedEventArgs e)
		{
			// pass to state
			Location location = e.Location;
			this.RunOnUiThread (() => {
				AppModel.log ("legacy location update");
				State.CurrentLocation = new PointInSpace (location.Latitude, location.Longitude, 0);
			});
		}

		public void HandleProviderDisabled (object sender, ProviderDisabledEventArgs e)
		{
		}

		public void HandleProviderEnabled (object sender, ProviderEnabledEventArgs e)
		{
		}

		public void HandleStatusChanged (object sender, StatusChangedEventArgs e)
		{
		}

		/// <summary>
		/// Checks if Google Play services are available.
		/// </summary>
		/// <returns><c>true</c>, if play services are available, <c>false</c> otherwise.</returns>
		private bool checkPlayServices ()
		{
			// This request code goes to the error dialog; OnActivityResult has no case for it.
			const int PLAY_SERVICES_RESOLUTION_REQUEST = 9000;
			GoogleApiAvailability apiAvailability = GoogleApiAvailability.Instance;
			int resultCode = apiAvailability.IsGooglePlayServicesAvailable (this);
			// A user-resolvable error shows a dialog and still returns false; availability is
			// checked again on the next resume.
			if (resultCode != ConnectionResult.Success) {
				if (apiAvailability.IsUserResolvableError (resultCode)) {
					apiAvailability.GetErrorDialog (this, resultCode, PLAY_SERVICES_RESOLUTION_REQUEST).Show ();
				} else {
					// Device is not supported
					return false;
				}
				return false;
			}
			return true;
		}
	}

	/// <summary>
	/// The index is either a tab position or EXIT (-1) for the exit menu item.
	/// </summary>
	class MyMenuListener : Java.Lang.Object, IMenuItemOnMenuItemClickListener, global::Android.App.ActionBar.ITabListener
	{
		public static int EXIT = -1;
		int index;

		public MyMenuListener (int index)
		{
			this.index = index;
		}

		public bool
		OnMenuItemClick (IMenuItem item)
		{
			// The exit item clears state and finishes the current activity; any other index
			// selects that tab.
			if (EXIT == index) {
				if (MainActivity.CURRENT != null) {
					State.clearState ();
					MainActivity.CURRENT.Finish ();
				}
			} else {
				((GUI)State.getState ().Gui).selectTab (index);
			}
			return true;
		}

		public void OnTabReselected (global::Android.App.ActionBar.Tab tab, FragmentTransaction ft)
		{
			// Reselecting a tab pops it back to its root model.
			if (MainActivity.CURRENT != null && !MainActivity.CURRENT.DoNotFireActionDuringOptionsMenuSetup) {
				AppModel.log ("tab reselect: " + index);
				((GUI)State.getState ().Gui).popToRoot (index);
			}
		}

		public void OnTabSelected (global::Android.App.ActionBar.Tab tab, FragmentTransaction ft)
		{
			if (MainActivity.CURRENT != null && !MainActivity.CURRENT.DoNotFireActionDuringOptionsMenuSetup) {
				AppModel.log ("tab select: " + index);
				((GUI)State.getState ().Gui).selectTab (index);
			}
		}

		public void OnTabUnselected (global::Android.App.ActionBar.Tab tab, FragmentTransaction ft)
		{
		}
	}

	/// <summary>
	/// Runs the toolbar item's action and always reports the click as consumed.
	/// </summary>
	class MyActionListener : Java.Lang.Object, IMenuItemOnMenuItemClickListener
	{
		ToolbarItem toolbarItem;

		public MyActionListener (ToolbarItem toolbarItem)
		{
			this.toolbarItem = toolbarItem;
		}

		public bool OnMenuItemClick (IMenuItem item)
		{
			toolbarItem.Action ();
			return true;
		}
	}
}
