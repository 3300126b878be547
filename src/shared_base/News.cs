using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace shared_base
{
	/// <summary>
	/// Loads the news of a special "news" view: POST appserv.xml with appid, type=news and the
	/// view's channel (left out when empty). The answer is a JSON array, newest first, of
	/// {"title", "text", "date"}; each entry becomes a block (title as header, date as subheader)
	/// holding one content with the text.
	/// </summary>
	public class News : DownloadCallback
	{
		private readonly XmlNode specialNode;
		private Download download;
		private MemoryStream stream;

		public News (ViewModel pageModel)
		{
			// SpecialViewModel.asViewModel wraps the special node as the view's only child; the
			// model of loaded news keeps it first (TeltatiaNews refreshes with that model).
			this.specialNode = pageModel.getNode ().getChild (0);
			this.stream = new MemoryStream ();
			this.download = new Download (this, this.stream);
			string post = "appid=" + AppModel.CurrentApp.getID () + "&type=news";
			string channel = specialNode.getAttribute ("channel", string.Empty);
			if (channel.Length > 0) {
				post += "&channel=" + Uri.EscapeDataString (channel);
			}
			this.download.setPost (true, new UTF8Encoding (false).GetBytes (post));
			this.download.setPath ("appserv.xml");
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

		public virtual void downloadComplete (string errorMessage, int httpStatusCode)
		{
			if (errorMessage != null) {
				Toast.toast (errorMessage, true);
				return;
			}
			string result = new UTF8Encoding (false).GetString (this.stream.ToArray ());
			JArray parsed = JsonConvert.DeserializeObject<JArray> (result, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
			// The special node stays the view's first child (blocks are read by tag), so a refresh
			// built from this model asks for the same channel again.
			FakeXmlNode view = new FakeXmlNode ("view", string.Empty, new string[] { "id", specialNode.getAttribute ("id", string.Empty) }, specialNode);
			foreach (JToken item in parsed) {
				FakeXmlNode block = new FakeXmlNode ("block", string.Empty, new string[] {
					"header_line", (string)item ["title"] ?? string.Empty,
					"subheader_line", (string)item ["date"] ?? string.Empty
				}, null);
				block.addChild (new FakeXmlNode ("content", (string)item ["text"] ?? string.Empty, new string[] { }, null));
				view.addChild (block);
			}
			succeeded (new ViewModel (view));
		}
	}
}
