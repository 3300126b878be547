// Stands in for Mono.Android's Android.Webkit: a web view that keeps its history, fetches its pages over HTTP
// (title and links are kept for the screen and for taps) and calls its client.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Device;

namespace Android.Webkit
{
	public enum ClientError { Connect = -6 }
	public class MimeTypeMap : Java.Lang.Object
	{
		static readonly Dictionary<string, string> types = new Dictionary<string, string> {
			{ "vcf", "text/x-vcard" }, { "ics", "text/calendar" }, { "jpg", "image/jpeg" }, { "png", "image/png" }, { "html", "text/html" } };
		public static MimeTypeMap Singleton { get; } = new MimeTypeMap ();
		/// <summary>
		/// Only these five extensions are known; Android's map covers many more, so other lookups
		/// give null here where Android may give a type.
		/// </summary>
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
		/// <summary>
		/// Ignored, where Android stores the zoom setting.
		/// </summary>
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
		static readonly HttpClient http = new HttpClient (new HttpClientHandler { UseProxy = false });
		readonly List<string> history = new List<string> ();
		int current = -1;
		WebViewClient client;
		CancellationTokenSource loading;
		string shown;
		internal readonly List<Tuple<string, string>> Links = new List<Tuple<string, string>> ();
		public WebView (Context context) : base (context) { }
		public WebSettings Settings { get; } = new WebSettings.Impl ();
		public string Url { get { return current >= 0 ? history [current] : null; } }
		internal IDictionary<string, string> Headers { get; private set; }
		/// <summary>
		/// The chrome client is dropped, unlike Android, which keeps it for progress, titles and
		/// dialogs.
		/// </summary>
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
		// Fetches the page off the UI thread; the result reaches the client on the UI thread unless StopLoading came first.
		void Load ()
		{
			string url = Url;
			var headers = Headers;
			loading?.Cancel ();
			var cts = loading = new CancellationTokenSource ();
			shown = "(loading)";
			Links.Clear ();
			client?.OnPageStarted (this, url, null);
			var fetch = Fetch (url, headers, cts.Token);
			Action done = () => World.Post (() => {
				if (cts.IsCancellationRequested) return;
				loading = null;
				var r = fetch.Result;
				shown = r.Item1;
				Links.AddRange (r.Item2);
				// Every failure is reported as Connect; Android passes the matching error code,
				// such as host lookup or timeout.
				if (r.Item3 != null) client?.OnReceivedError (this, ClientError.Connect, r.Item3, url);
				client?.OnPageFinished (this, url);
			}, 0);
			fetch.ContinueWith (t => done ());
		}
		static async Task<Tuple<string, List<Tuple<string, string>>, string>> Fetch (string url, IDictionary<string, string> headers, CancellationToken cancel)
		{
			var links = new List<Tuple<string, string>> ();
			try {
				var request = new HttpRequestMessage (HttpMethod.Get, url);
				if (headers != null) foreach (var h in headers) request.Headers.TryAddWithoutValidation (h.Key, h.Value);
				using (var response = await http.SendAsync (request, cancel)) {
					string type = response.Content.Headers.ContentType?.MediaType ?? string.Empty;
					byte[] body = await response.Content.ReadAsByteArrayAsync (cancel);
					string status = response.IsSuccessStatusCode ? string.Empty : " (" + (int)response.StatusCode + ")";
					if (type != "text/html") return Tuple.Create ("(" + type + ", " + body.Length + " bytes)" + status, links, (string)null);
					string html = System.Text.Encoding.UTF8.GetString (body);
					var title = Regex.Match (html, "<title>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
					foreach (Match m in Regex.Matches (html, "<a\\s[^>]*href\\s*=\\s*\"([^\"]*)\"[^>]*>(.*?)</a>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
						links.Add (Tuple.Create (WebUtility.HtmlDecode (Regex.Replace (m.Groups [2].Value, "<[^>]*>", string.Empty)).Trim (), new Uri (new Uri (url), WebUtility.HtmlDecode (m.Groups [1].Value)).AbsoluteUri));
					return Tuple.Create ("\"" + (title.Success ? WebUtility.HtmlDecode (title.Groups [1].Value.Trim ()) : string.Empty) + "\"" + status, links, (string)null);
				}
			} catch (Exception e) when (!cancel.IsCancellationRequested) {
				return Tuple.Create ("(error)", links, e.Message);
			}
		}
		public bool CanGoBack () { return current > 0; }
		public bool CanGoForward () { return current < history.Count - 1; }
		public void GoBack () { if (CanGoBack ()) { current--; Load (); } }
		public void GoForward () { if (CanGoForward ()) { current++; Load (); } }
		public void Reload () { if (current >= 0) Load (); }
		public void StopLoading () { if (loading != null) { loading.Cancel (); loading = null; shown = "(stopped)"; } }
		// The link of the page shown with this text or address, or null.
		internal string LinkTo (string text) { return loading != null ? null : Links.Where (l => l.Item1 == text || l.Item2 == text).Select (l => l.Item2).FirstOrDefault (); }
		// A tap on a link in the page.
		internal void FollowLink (string url)
		{
			if (client == null || !client.ShouldOverrideUrlLoading (this, url)) LoadUrl (url);
		}
		internal override string Describe () { return Url == null ? null : Url + " " + shown; }
	}
}
