// Stands in for Mono.Android's Android.Webkit: a web view that keeps its history and calls its client; nothing is fetched.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Device;

namespace Android.Webkit
{
	public enum ClientError { Unknown = -1 }
	public class MimeTypeMap : Java.Lang.Object
	{
		static readonly Dictionary<string, string> types = new Dictionary<string, string> {
			{ "vcf", "text/x-vcard" }, { "ics", "text/calendar" }, { "jpg", "image/jpeg" }, { "png", "image/png" }, { "html", "text/html" } };
		public static MimeTypeMap Singleton { get; } = new MimeTypeMap ();
		public string GetMimeTypeFromExtension (string extension) { string t; return types.TryGetValue (extension, out t) ? t : null; }
	}
	public class WebChromeClient : Java.Lang.Object { public WebChromeClient () { } }
	public abstract class WebSettings : Java.Lang.Object
	{
		internal class Impl : WebSettings { }
		public bool BuiltInZoomControls { get; set; }
		public bool JavaScriptEnabled { get; set; }
		public bool LoadWithOverviewMode { get; set; }
		public bool UseWideViewPort { get; set; }
		public void SetSupportZoom (bool support) { }
	}
	public class WebViewClient : Java.Lang.Object
	{
		public WebViewClient () { }
		public virtual bool ShouldOverrideUrlLoading (WebView view, string url) { return false; }
		public virtual void OnPageFinished (WebView view, string url) { }
		public virtual void OnPageStarted (WebView view, string url, Bitmap favicon) { }
		public virtual void OnReceivedError (WebView view, ClientError errorCode, string description, string failingUrl) { }
	}
	public class WebView : Android.Widget.AbsoluteLayout
	{
		readonly List<string> history = new List<string> ();
		int current = -1;
		WebViewClient client;
		public WebView (Context context) : base (context) { }
		public WebSettings Settings { get; } = new WebSettings.Impl ();
		internal string Url { get { return current >= 0 ? history [current] : null; } }
		internal IDictionary<string, string> Headers { get; private set; }
		public void SetWebChromeClient (WebChromeClient client) { }
		public void SetWebViewClient (WebViewClient client) { this.client = client; }
		public void LoadUrl (string url) { LoadUrl (url, null); }
		public void LoadUrl (string url, IDictionary<string, string> additionalHttpHeaders)
		{
			history.RemoveRange (current + 1, history.Count - current - 1);
			history.Add (url);
			current++;
			Headers = additionalHttpHeaders;
			Load ();
		}
		void Load ()
		{
			string url = Url;
			client?.OnPageStarted (this, url, null);
			World.Post (() => client?.OnPageFinished (this, url), 0);
		}
		public bool CanGoBack () { return current > 0; }
		public bool CanGoForward () { return current < history.Count - 1; }
		public void GoBack () { if (CanGoBack ()) { current--; Load (); } }
		public void GoForward () { if (CanGoForward ()) { current++; Load (); } }
		public void Reload () { if (current >= 0) Load (); }
		public void StopLoading () { }
		// A tap on a link in the page.
		internal void FollowLink (string url)
		{
			if (client == null || !client.ShouldOverrideUrlLoading (this, url)) LoadUrl (url);
		}
		internal override string Describe () { return Url; }
	}
}
