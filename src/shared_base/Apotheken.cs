/*
 * Fetches pharmacy entries from the app server and expands a content template once per entry. The
 * private constructor builds a form-encoded POST body from the app id, the current location and
 * the page model's settings. It also binds a Download that writes into an in-memory stream. Once
 * begin has started the request, downloadComplete parses that stream as a JSON array into results
 * and shows a copy of the page model that uses this object as its template processor. replace
 * reads results, so it yields no nodes before a download has completed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace shared_base
{
	public class Apotheken : DownloadCallback, ContentTemplateProcessor
	{
		private readonly ViewModel pageModel;
		private Download download;
		private MemoryStream stream;
		/// <summary>
		/// Filled only by downloadComplete, which appends one dictionary per JSON array element.
		/// </summary>
		private readonly List<Dictionary<string, object>> results = new List<Dictionary<string, object>> ();

		private Apotheken (ViewModel pageModel)
		{
			this.pageModel = pageModel;
			this.stream = new MemoryStream ();
			this.download = new Download (this, this.stream);
			string post = "appid=";
			post += AppModel.CurrentApp.getID ();
			post += "&type=apotheken";
			if (State.CurrentLocation != null) {
				// Invariant culture keeps '.' as the decimal separator, so 52.5 is sent as "52.5"
				// and not "52,5" under a German culture.
				post += "&lat=" + State.CurrentLocation.Latitude.ToString (CultureInfo.InvariantCulture.NumberFormat);
				post += "&lng=" + State.CurrentLocation.Longitude.ToString (CultureInfo.InvariantCulture.NumberFormat);
			}
			// Each optional field is added only when non-null and is escaped, so a space or '&' in
			// a place name cannot split the form body.
			if (pageModel.getApothekenOrt () != null) {
				post += "&ort=" + Uri.EscapeDataString (pageModel.getApothekenOrt ());
			}
			if (pageModel.getApothekenPlz () != null) {
				post += "&plz=" + Uri.EscapeDataString (pageModel.getApothekenPlz ());
			}
			if (pageModel.getApothekenUrl () != null) {
				post += "&url=" + Uri.EscapeDataString (pageModel.getApothekenUrl ());
			}
			if (pageModel.getApothekenCount () != null) {
				post += "&count=" + Uri.EscapeDataString (pageModel.getApothekenCount ());
			}
			if (pageModel.getApothekenZeitraum () != null) {
				post += "&zeitraum=" + Uri.EscapeDataString (pageModel.getApothekenZeitraum ());
			}
			// UTF8Encoding(false) encodes the body without a byte-order mark.
			this.download.setPost (true, new UTF8Encoding (false).GetBytes (post));
			this.download.setPath ("appserv.xml");
		}

		public static Apotheken forModel (ViewModel pageModel)
		{
			// Returns null after a toast when near-me results are requested but no location is
			// known, so callers must check for null.
			if (pageModel.getApothekenNearme () && State.CurrentLocation == null) {
				Toast.toast (Strings.getString ("map.apo.unknown.location"), true);
				return null;
			} else {
				return new Apotheken (pageModel);
			}
		}

		public void cancel ()
		{
			this.download.cancel ();
		}

		public void begin (bool showStatus = false)
		{
			this.download.begin (showStatus, true);
		}

		protected virtual void succeeded (ViewModel viewModel)
		{
		}

		public bool isTemplate (XmlNode node)
		{
			// A missing template attribute defaults to empty and never matches "apo".
			return node.getAttribute ("template", string.Empty).Equals ("apo");
		}

		public List<XmlNode> replace (XmlNode node)
		{
			List<XmlNode> nodes = new List<XmlNode> ();
			foreach (Dictionary<string, object> result in results) {
				// Each result gets a fresh copy of the template node, so placeholders filled for
				// one entry don't leak into the next.
				XmlNode templatedNode = new XmlNode (node);
				string template = templatedNode.getText ();
				string tel = null;
				string lat = null;
				string lng = null;
				string[] keys = { "datum", "apotheke", "strasse", "plz", "ort", "tel", "lat", "lng" };
				foreach (string key in keys) {
					if (result.ContainsKey (key)) {
						string keyTemplate = "#" + key;
						if (key.Equals ("tel") && template.Contains (keyTemplate) && (!templatedNode.hasNonEmptyAttribute ("action_target") || !templatedNode.getAttribute ("action_target").StartsWith ("tel://"))) {
							tel = result [key].ToString ();
						}
						if (key.Equals ("lat")) {
							if (!templatedNode.hasNonEmptyAttribute ("action_target") || !templatedNode.getAttribute ("action_target").StartsWith ("map://route=")) {
								lat = result [key].ToString ();
							}
						}
						if (key.Equals ("lng")) {
							if (!templatedNode.hasNonEmptyAttribute ("action_target") || !templatedNode.getAttribute ("action_target").StartsWith ("map://route=")) {
								lng = result [key].ToString ();
							}
						}
						templatedNode.setReplacementText (templatedNode.getText ().Replace (keyTemplate, result [key].ToString ()));
						Dictionary<string, string> attributes = templatedNode.fullAttributeAccess ();
						string[] names = new string[attributes.Count];
						// Names are copied to an array first so putAttribute doesn't change the
						// dictionary while its keys are being enumerated.
						attributes.Keys.CopyTo (names, 0);
						foreach (string name in names) {
							templatedNode.putAttribute (name, attributes [name].Replace (keyTemplate, result [key].ToString ()));
						}
					}
				}
				nodes.Add (templatedNode);
				if (tel != null) {
					// Traced examples: "0231 / 12-34" becomes "+492311234", "0049 231" becomes
					// "+49231", and "+49 (0)231 1234" becomes "+492311234".
					string normalized = tel.Replace ("/", string.Empty).Replace (" ", string.Empty).Replace ("-", string.Empty);
					if (normalized.StartsWith ("00")) {
						normalized = normalized.Substring (2);
					}
					if (normalized.StartsWith ("0")) {
						normalized = normalized.Substring (1);
					}
					if (normalized.StartsWith ("49")) {
						normalized = "+" + normalized;
					}
					if (!normalized.StartsWith ("+49")) {
						normalized = "+49" + normalized;
					}
					if (normalized.Contains ("(0)")) {
						normalized = normalized.Replace ("(0)", string.Empty);
					}
					templatedNode = new FakeXmlNode ("content", normalized + " Anrufen", new[] { "action_target", "tel://" + normalized }, null);
					nodes.Add (templatedNode);
					// A spacer follows the call button only when no route button comes next,
					// because the route block adds its own spacer.
					if (lat == null || lng == null) {
						templatedNode = new FakeXmlNode ("content", string.Empty, new[] { "transparent_background", "1" }, null);
						nodes.Add (templatedNode);
					}
				}
				if (lat != null && lng != null) {
					// Builds a route from the user's position ("ME") to the pharmacy's
					// coordinates.
					templatedNode = new FakeXmlNode ("content", "Anfahrt", new[] { "action_target", "map://route=ME,ME," + lat + "," + lng }, null);
					nodes.Add (templatedNode);
					templatedNode = new FakeXmlNode ("content", string.Empty, new[] { "transparent_background", "1" }, null);
					nodes.Add (templatedNode);
				}
			}
			return nodes;
		}

		public virtual void downloadComplete (string errorMessage, int httpStatusCode)
		{
			// On failure only a toast is shown; results and the GUI are left unchanged.
			if (errorMessage != null) {
				Toast.toast (errorMessage, true);
			}
			else {
				string result = new UTF8Encoding (false).GetString (this.stream.ToArray ());
				// The response must be a top-level JSON array of objects keyed by field name.
				JArray parsed = JsonConvert.DeserializeObject<JArray> (result);
				foreach (JToken item in parsed) {
					results.Add (item.ToObject<Dictionary<string, object>> ());
				}
				ViewModel newPageModel = new ViewModel (new XmlNode (this.pageModel.getNode ()), false);
				// The processor is set before showModel so the shown page can expand its "apo"
				// templates from results.
				newPageModel.ContentTemplateProcessor = this;
				State.getState ().Gui.showModel (newPageModel);
			}
		}
	}
}
