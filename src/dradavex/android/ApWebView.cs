/*
 * Hosts a model-driven WebView inside a GuiView, and provides a ScrollView that reports its
 * vertical offset to its view controller on every scroll change.
 */
using shared_base;
using Android.Content;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Android.Provider;

namespace dradavex.android
{
    public class ApWebView : GuiView
    {
        private WebView webView;

        public ApWebView (WebViewModel model) : base(model)
        {
            webView = new WebView (model);
            setContent (webView);
        }

        public override void free ()
        {
            base.free ();
            webView.Dispose();
            webView = null;
        }

    }

    public class ApScrollView : ScrollView
    {
        public ApScrollView(Context context) : base(context)
        {
        }

        public GuiViewController ViewController { get; set; }

        /// <summary>
        /// t is the new vertical scroll offset in pixels, so ScrollPosition here holds a pixel
        /// offset, not the row position ApListView stores.
        /// </summary>
        protected override void OnScrollChanged(int l, int t, int oldl, int oldt)
        {
            base.OnScrollChanged(l, t, oldl, oldt);
            if(this.ViewController != null)
            {
                this.ViewController.ScrollPosition = t;
            }
        }
    }
}
