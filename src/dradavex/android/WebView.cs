/*
 * Provides an in-app browser view and a pull-to-refresh news list. WebView stacks a MyWebView
 * above a WebButtons bar; MyWebViewClient keeps the bar in step with history, shows a modal
 * loading dialog for each page, and sends every link through Route.processCustomRouteLinks before
 * loading it itself, adding a header for the app's web contexts. MyWebView holds its address until
 * first drawn. TeltatiaNews starts a TeltatiaNewsRequest on first draw or on swipe, and the
 * request feeds results back through setModel and requestComplete into MySwipeLayout.
 */
using System;
using System.Collections.Generic;
using Android.Widget;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Webkit;
using Android.App;
using Android.Views;
using Android.Webkit;
using shared_base;
using Android.Net;
using Android.Util;
using Android.Widget;

namespace dradavex.android
{
    /// <summary>
    /// Root of the browser screen; the model supplies the start address, the background color and
    /// whether the button bar shows.
    /// </summary>
    public class WebView : RelativeLayout
    {
        public WebViewModel WebViewModel
        {
            get;
            private set;
        }
        public MyWebViewClient Client
        {
            get;
            set;
        }
        public WebButtons WebButtons
        {
            get;
            private set;
        }
        public MyWebView MyWebView
        {
            get;
            set;
        }
        private string Url
        {
            get;
            set;
        }

        public WebView(WebViewModel model) : base(MainActivity.CURRENT) 
        {
            this.WebViewModel = model;
            this.MyWebView = new MyWebView();
            // Set before the view is drawn, so MyWebView only stores it here and loads it on its
            // first draw.
            this.MyWebView.URL = model.getUrl();
            this.Client = new MyWebViewClient(this);
            this.MyWebView.SetWebViewClient(this.Client);
            this.MyWebView.SetWebChromeClient(new MyWebChromeClient());

            // Ids for the two children: WebButtons gets 123 and MyWebView 124; the bar needs an id
            // so the web view can be placed Above it.
            int id = 123;// dummy

            this.WebButtons = new WebButtons();
            this.WebButtons.Id = id++;
            
            // Back and forward start disabled; MyWebViewClient updates them when a page finishes.
            this.WebButtons.enableBack(false);
            this.WebButtons.enableForward(false);
            this.WebButtons.enableWeb(true);

            this.WebButtons.Reload.Click += (object sender, System.EventArgs e) =>
            {
                // ViewAction is a shared gate: while actions are disabled the tap is dropped, and
                // each handled tap closes the gate for a while, 500 for reload and history moves
                // and 2000 for leaving to an external browser.
                if (ViewAction.ActionsDisabled) return;
                ViewAction.disableActionsFor(500);
                this.MyWebView.Reload();
            };

            this.WebButtons.Web.Click += (object sender, System.EventArgs e) =>
            {
                if (ViewAction.ActionsDisabled) return;
                ViewAction.disableActionsFor(2000);
                Intent intent = new Intent(Intent.ActionView);
                // The page shown (after followed links), or the start page while none is yet.
                intent.SetData(Android.Net.Uri.Parse(this.MyWebView.Url ?? this.MyWebView.URL));
                MainActivity.CURRENT.StartActivity(intent);
            };

            this.WebButtons.Back.Click += (object sender, System.EventArgs e) =>
            {
                if (ViewAction.ActionsDisabled) return;
                // The gate is only closed when there is history to move through, so a tap with
                // nothing behind does not block other buttons.
                if (this.MyWebView.CanGoBack())
                {
                    ViewAction.disableActionsFor(500);
                    this.MyWebView.GoBack();
                }
            };

            this.WebButtons.Forward.Click += (object sender, System.EventArgs e) =>
            {
                if (ViewAction.ActionsDisabled) return;
                if (this.MyWebView.CanGoForward())
                {
                    ViewAction.disableActionsFor(500);
                    this.MyWebView.GoForward();
                }
            };

            using (RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent))
            {
                // The bar is a fixed 44 dip strip across the bottom.
                layoutParams.Height = GuiView.FortyFourDip;
                layoutParams.AddRule(LayoutRules.AlignParentLeft);
                layoutParams.AddRule(LayoutRules.AlignParentRight);
                layoutParams.AddRule(LayoutRules.AlignParentBottom);
                this.AddView(this.WebButtons, layoutParams);
            }
            
            this.MyWebView.Id = id++;
            using (RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams(
                RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent))
            {
                // The web view fills everything between the top and the bar.
                layoutParams.AddRule(LayoutRules.Above, this.WebButtons.Id);
                layoutParams.AddRule(LayoutRules.AlignParentLeft);
                layoutParams.AddRule(LayoutRules.AlignParentRight);
                layoutParams.AddRule(LayoutRules.AlignParentTop);
                this.AddView(this.MyWebView, layoutParams);
            }
            if (model != null && model.hasBgColor())
            {
                // Only a model with a background color replaces the web view's default one.
                this.MyWebView.SetBackgroundColor(model.getBgColor());
            }
            if (!model.hasToolbar()) { this.WebButtons.Visibility = ViewStates.Gone; }
        }

        protected override void OnDetachedFromWindow()
        {
            // Loading is stopped when the view leaves the window; any exception from stopping is
            // swallowed so detaching goes on.
            base.OnDetachedFromWindow();
            try
            {
                this.MyWebView.StopLoading();
            }
            catch (System.Exception)
            {

            }
        }
    }
    
    /// <summary>
    /// Android web view that waits until it is first drawn before loading, so a view that is built
    /// but never shown loads nothing.
    /// </summary>
    public class MyWebView : Android.Webkit.WebView
    {
        /// <summary>
        /// False until the first OnDraw; after that, URL changes load at once.
        /// </summary>
        private bool visible = false;

        private string _url;
        /// <summary>
        /// Start address requested by the app, separate from the base class Url, which reports the
        /// page actually shown. Example: set before the first draw, it is only stored; set after
        /// it, it loads straight away.
        /// </summary>
        public string URL { 
            get {
                return _url;
            }
            set {
                _url = value;
                if (visible)
                {
                    LoadUrl(_url);
                }
            }
        }

        public MyWebView() : base(MainActivity.CURRENT)
        {
            // JavaScript, pinch zoom with built-in controls, and a wide viewport with overview
            // mode so pages are scaled to fit the screen width.
            Settings.JavaScriptEnabled = true;
            Settings.SetSupportZoom(true);
            Settings.BuiltInZoomControls = true;
            Settings.UseWideViewPort = true;
            Settings.LoadWithOverviewMode = true;
        }

        protected override void OnDraw(global::Android.Graphics.Canvas canvas)
        {
            base.OnDraw(canvas);
            // Only the first draw loads; visible then stays true, so later redraws don't reload.
            if (visible == false && this.URL != null)
            {
                LoadUrl(URL);
            }
            visible = true;
        }
    }

    /// <summary>
    /// Bottom bar with back, forward, reload and open-in-browser buttons from the button_bar
    /// layout; each enable method sets a button's state and its image together.
    /// </summary>
    public class WebButtons : FrameLayout
    {
        public ImageButton Back { get; private set; }
        public ImageButton Forward { get; private set; }
        public ImageButton Reload { get; private set; }
        public ImageButton Web { get; private set; }

        private readonly Drawable backDrawable, forwardDrawable, reloadDrawable, webDrawable;
        private readonly Drawable backDrawableDisabled, forwardDrawableDisabled, reloadDrawableDisabled, webDrawableDisabled;

        public WebButtons() : base(MainActivity.CURRENT)
        {
            this.SetBackgroundColor(base.Context.Resources.GetColor(Android.Resource.Color.BackgroundLight));

            // Inflated with this as parent for its layout params but not attached, then added to
            // fill the bar.
            View view = MainActivity.CURRENT.LayoutInflater.Inflate(Resource.Layout.button_bar, this, false);
            FrameLayout.LayoutParams layoutParams = new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.MatchParent);
            this.AddView(view, layoutParams);

            this.Back = (ImageButton)view.FindViewById(Resource.Id.back);
            this.Forward = (ImageButton)view.FindViewById(Resource.Id.forward);
            this.Reload = (ImageButton)view.FindViewById(Resource.Id.reload);
            this.Web = (ImageButton)view.FindViewById(Resource.Id.web);

            this.backDrawable = base.Context.Resources.GetDrawable(Resource.Drawable.black_left_long);
            this.forwardDrawable = base.Context.Resources.GetDrawable(Resource.Drawable.black_right_long);
            this.reloadDrawable = base.Context.Resources.GetDrawable(Resource.Drawable.black_refresh);
            this.webDrawable = base.Context.Resources.GetDrawable(Resource.Drawable.black_web);

            this.backDrawableDisabled = convert(base.Context.Resources.GetDrawable(Resource.Drawable.black_left_long));
            this.forwardDrawableDisabled = convert(base.Context.Resources.GetDrawable(Resource.Drawable.black_right_long));
            this.reloadDrawableDisabled = convert(base.Context.Resources.GetDrawable(Resource.Drawable.black_refresh));
            this.webDrawableDisabled = convert(base.Context.Resources.GetDrawable(Resource.Drawable.black_web));
        }

        public void enableBack(bool enabled)
        {
            this.Back.Enabled = enabled;
            this.Back.SetImageDrawable(enabled ? backDrawable : backDrawableDisabled);
        }

        public void enableForward(bool enabled)
        {
            this.Forward.Enabled = enabled;
            this.Forward.SetImageDrawable(enabled ? forwardDrawable : forwardDrawableDisabled);
        }

        public void enableWeb(bool enabled)
        {
            this.Web.Enabled = enabled;
            this.Web.SetImageDrawable(enabled ? webDrawable : webDrawableDisabled);
        }

        public void enableRefresh(bool enabled)
        {
            this.Reload.Enabled = enabled;
            this.Reload.SetImageDrawable(enabled ? reloadDrawable : reloadDrawableDisabled);
        }

        private Drawable convert(Drawable drawable)
        {
            return drawable;
        }
    }

    public class MyWebChromeClient : WebChromeClient
    {
        public MyWebChromeClient() : base() { }
    }

    public class MyWebViewClient : WebViewClient
    {
        /// <summary>
        /// Loading dialog for the page being loaded; null when none is shown.
        /// </summary>
        private Android.App.ProgressDialog pd;
        /// <summary>
        /// Owning view, used to reach its buttons and its MyWebView.
        /// </summary>
        private WebView webView;

        public MyWebViewClient(WebView webView) : base()
        {
            this.webView = webView;
        }

        public override void OnReceivedError(global::Android.Webkit.WebView view, ClientError errorCode, string description, string failingUrl)
        {
            base.OnReceivedError(view, errorCode, description, failingUrl);
        }

        /// <summary>
        /// Ends a load: closes the dialog, enables reload again, and enables back and forward only
        /// where the history allows.
        /// </summary>
        public override void OnPageFinished(global::Android.Webkit.WebView view, string url)
        {
            base.OnPageFinished(view, url);
            cancelDialog();
            this.webView.WebButtons.Reload.Enabled = true;
            this.webView.WebButtons.Back.Enabled = webView.MyWebView.CanGoBack();
            this.webView.WebButtons.enableForward(webView.MyWebView.CanGoForward());
            this.webView.WebButtons.enableBack(webView.MyWebView.CanGoBack());
        }

        /// <summary>
        /// Starts a load: reload is disabled, any earlier dialog is closed so only one is open, and
        /// a new dialog covers the screen until the page finishes or the user cancels.
        /// </summary>
        public override void OnPageStarted(global::Android.Webkit.WebView view, string url, Android.Graphics.Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);
            webView.WebButtons.enableRefresh(false);
            cancelDialog();
            pd = new Android.App.ProgressDialog(MainActivity.CURRENT);
            pd.SetTitle(string.Empty);
            pd.SetMessage(Strings.getString("webview.loading"));
            pd.Indeterminate = true;
            pd.SetCanceledOnTouchOutside(false);
            // Neither touching outside nor the back key closes it; only the cancel button does.
            pd.SetCancelable(false);
            // Cancel stops the load, closes the dialog and restores the buttons the same way
            // OnPageFinished does.
            pd.SetButton((int)DialogButtonType.Negative, Strings.getString("dialog.cancel"), new EventHandler<DialogClickEventArgs>((sender, e) =>
            {
                AppModel.log("cancel load");
                try
                {
                    webView.MyWebView.StopLoading();
                }
                catch (System.Exception)
                {

                }
                webView.Client.cancelDialog();
                webView.WebButtons.enableRefresh(true);
                webView.WebButtons.enableBack(webView.MyWebView.CanGoBack());
                webView.WebButtons.enableForward(webView.MyWebView.CanGoForward());
            }));
            pd.Show();
        }

        /// <summary>
        /// Can be called any number of times: after the first call pd is null, so later calls do
        /// nothing.
        /// </summary>
        public void cancelDialog()
        {
            if (pd != null)
            {
                if (pd.IsShowing)
                {
                    pd.Cancel();
                }
                pd = null;
            }
        }

        /// <summary>
        /// Every link is taken over: the custom route handler gets the first chance, and otherwise
        /// this view loads the address itself, so the method returns true on every path.
        /// </summary>
        public override bool ShouldOverrideUrlLoading(global::Android.Webkit.WebView view, string url)
        {
            try
            {
                using (var parsedUrl = new Java.Net.URL(url))
                {
                    String host = parsedUrl.Host;
                    // Plus signs become spaces before percent-decoding, so an encoded plus
                    // survives: the path /a+b%2B becomes /a b+.
                    String path = parsedUrl.Path != null ? System.Uri.UnescapeDataString(parsedUrl.Path.Replace('+', ' ')) : null;
                    String query = parsedUrl.Query != null ? System.Uri.UnescapeDataString(parsedUrl.Query.Replace('+', ' ')) : null;
                    // When the route handler claims the link, nothing is loaded here.
                    if (Route.processCustomRouteLinks(webView.WebViewModel, host, path, query, url))
                    {
                        return true;
                    }
                }
            }
            catch (System.Exception)
            {

            }

            // A link that fails to parse, or whose route handling throws, falls through to a
            // normal load.
            Dictionary<string, string> extraHeaders = getExtraHeaders(url);
            if (extraHeaders != null)
            {
                webView.MyWebView.LoadUrl(url, extraHeaders);
            }
            else
            {
                webView.MyWebView.LoadUrl(url);
            }
            
            return true;
        }

        /// <summary>
        /// Returns the AppRequest header when the address lies under one of the app's web contexts,
        /// else null. The scheme and trailing slashes are dropped before a prefix test: an address
        /// ending in host/app/page/ becomes host/app/page, which matches a context host/app/
        /// trimmed to host/app.
        /// </summary>
        public static Dictionary<string,string> getExtraHeaders(string url)
        {
            string address = url;
            address = address.Replace("http://", string.Empty).Replace("https://", string.Empty);
            while (address.EndsWith("/"))
            {
                address = address.Substring(0, address.Length - 1);
            }
            foreach (string s in AppModel.CurrentApp.getWebContexts())
            {
                string context = s;
                while (context.EndsWith("/"))
                {
                    context = context.Substring(0, context.Length - 1);
                }
                if (address.StartsWith(context))
                {
                    // The first matching context decides, and the header value is 1.
                    return new Dictionary<string, string> { ["AppRequest"] = "1" };
                }
            }
            return null;
        }
    }

    /// <summary>
    /// News screen with pull to refresh; the first load waits for the first draw, and
    /// currentRequest holds the single running request.
    /// </summary>
    public class TeltatiaNews : ApPlainView, Android.Support.V4.Widget.SwipeRefreshLayout.IOnRefreshListener
    {
        private TeltatiaNewsRequest currentRequest;
        /// <summary>
        /// Counts every successful completion, and every completion after the first success; while
        /// it is zero, a failure re-arms the first-draw load.
        /// </summary>
        private int successfulLoadings = 0;
        private bool loadWorked = false;

        private MySwipeLayout swipeLayout;
        /// <summary>
        /// True until the first draw starts a load; requestComplete sets it again after a failure
        /// that comes before any success.
        /// </summary>
        private bool triggerLoad = true;

        public TeltatiaNews(SpecialViewModel viewModel) : base(viewModel.asViewModel())
        {
            this.swipeLayout = new MySwipeLayout();
            this.swipeLayout.SetOnRefreshListener(this);
            this.setContent(this.swipeLayout);
        }

        protected override void DispatchDraw(global::Android.Graphics.Canvas canvas)
        {
            base.DispatchDraw(canvas);
            if (triggerLoad)
            {
                // Reset before the request starts so redraws in the meantime don't start more; the
                // spinner is switched on here because this load does not come from a swipe.
                triggerLoad = false;
                this.swipeLayout.Refreshing = true;
                TeltatiaNewsRequest request = new TeltatiaNewsRequest(this.Model as ViewModel, this, true);
                currentRequest = request;
                request.begin(false);
            }
        }

        public void OnRefresh()
        {
            // Any running request is cancelled first, so only one is active at a time.
            this.cancelCurrentRequest();
            TeltatiaNewsRequest request = new TeltatiaNewsRequest(this.Model as ViewModel, this, true);
            currentRequest = request;
            request.begin(false);
        }

        private void cancelCurrentRequest()
        {
            TeltatiaNewsRequest request = currentRequest;
            if (request != null)
            {
                // Cleared before cancel, so the field never refers to a cancelled request.
                currentRequest = null;
                request.cancel();
            }
        }

        /// <summary>
        /// Called by the request when its download ends. Example: the first load fails with the
        /// counter at 0, so triggerLoad turns true and the next draw retries; after one success the
        /// counter is 1, and a later failure just adds 1 with no retry.
        /// </summary>
        public void requestComplete(bool success)
        {
            currentRequest = null;
            this.swipeLayout.Refreshing = false;
            AppModel.log("request complete success: " + success);

            if (!success && successfulLoadings == 0)
            {
                triggerLoad = true;
            }
            else
            {
                successfulLoadings++;
            }
        }

        /// <summary>
        /// Called by the request on success; rebuilds the scroll content from the new model and
        /// swaps it into the swipe layout.
        /// </summary>
        public void setModel(ViewModel model)
        {
            this.Model = model;
            var scroll = loadContent();
            swipeLayout.setContent(scroll);
        }
    }

    /// <summary>
    /// Swipe-to-refresh container with one FrameLayout child that holds the current ScrollView; the
    /// spinner cycles through four holo colors.
    /// </summary>
    public class MySwipeLayout : Android.Support.V4.Widget.SwipeRefreshLayout
    {
        private global::Android.Widget.FrameLayout frameLayout;
        private global::Android.Widget.ScrollView sv;

        public MySwipeLayout() : base(MainActivity.CURRENT)
        {
            frameLayout = new global::Android.Widget.FrameLayout(this.Context);
            this.AddView(frameLayout);

            this.SetColorSchemeResources(Android.Resource.Color.HoloBlueLight,
                Android.Resource.Color.HoloGreenLight,
                Android.Resource.Color.HoloOrangeLight,
                Android.Resource.Color.HoloRedLight);
        }

        /// <summary>
        /// The pull gesture triggers refresh only when the content cannot scroll further up; with
        /// no content yet, refresh is always allowed.
        /// </summary>
        public override bool CanChildScrollUp()
        {
            if (sv == null)
            {
                return false;
            }
            return sv.CanScrollVertically(-1);
        }

        /// <summary>
        /// Replacing the content disposes the previous scroll view, unless the same one is passed
        /// again.
        /// </summary>
        public void setContent(global::Android.Widget.ScrollView sv)
        {
            if (this.sv != null && this.sv != sv)
            {
                this.sv.Dispose();
            }
            this.sv = sv;
            this.frameLayout.RemoveAllViews();
            using (global::Android.Widget.FrameLayout.LayoutParams layoutParams = new global::Android.Widget.FrameLayout.LayoutParams(
                global::Android.Widget.FrameLayout.LayoutParams.MatchParent, global::Android.Widget.FrameLayout.LayoutParams.MatchParent))
            {
                this.frameLayout.AddView(sv, layoutParams);
            }
        }
    }

    /// <summary>
    /// Connects a shared News download to a TeltatiaNews view: parsed results go to setModel, and
    /// every finished download reports success or failure through requestComplete.
    /// </summary>
    public class TeltatiaNewsRequest : shared_base.News
    {
        private TeltatiaNews newsView;
        private bool refreshControlled;

        public TeltatiaNewsRequest(ViewModel pageModel, TeltatiaNews newsView, bool refreshControlled = false)
            : base(pageModel)
        {
            this.newsView = newsView;
            this.refreshControlled = refreshControlled;
        }

        protected override void succeeded(ViewModel viewModel)
        {
            newsView.setModel(viewModel);
        }

        public override void downloadComplete(string errorMessage, int httpStatusCode)
        {
            base.downloadComplete(errorMessage, httpStatusCode);
            // Only statuses 200 to 299 count as success, so 304 or 404 are reported as failures.
            newsView.requestComplete(httpStatusCode >= 200 && httpStatusCode < 300);
        }
    }    
}
