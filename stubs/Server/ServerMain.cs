// Stand-in for the app's server: plain HTTP on 127.0.0.1 (HttpListener). Each answer is computed from
// the request, the data folder (stubs/Server/data: push messages, news, weather, pharmacies, route
// area, web pages; click counts and uploads are written there) and the content folder
// (stubs/Server/content/<appID>/app_plist.xml and images, packed by Packer for content updates).
// dotnet run --project stubs/Server [-- PORT [DATADIR [CONTENTDIR]]]
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public partial class ServerMain
{
	readonly HttpListener listener = new HttpListener ();
	readonly string data;
	readonly string content;
	static readonly object fileLock = new object ();
	static int uploads;

	ServerMain (string data, string content)
	{
		this.data = Path.GetFullPath (data);
		this.content = Path.GetFullPath (content);
	}

	public static int Run (string[] args)
	{
		string home = ProjectDir ();
		int port = args.Length > 0 ? int.Parse (args [0]) : 8377;
		ServerMain server = Start (port, args.Length > 1 ? args [1] : Path.Combine (home, "data"), args.Length > 2 ? args [2] : Path.Combine (home, "content"));
		Console.WriteLine ("serving http://127.0.0.1:" + port + "/ data " + server.data + " content " + server.content);
		Thread.Sleep (Timeout.Infinite);
		return 0;
	}

	/// <summary>
	/// Starts serving in the background (the tests call this in-process); Stop ends it.
	/// </summary>
	public static ServerMain Start (int port, string dataDir, string contentDir)
	{
		ServerMain server = new ServerMain (dataDir, contentDir);
		server.listener.Prefixes.Add ("http://127.0.0.1:" + port + "/");
		server.listener.Start ();
		new Thread (server.Loop) { IsBackground = true }.Start ();
		return server;
	}

	public void Stop ()
	{
		listener.Close ();
	}

	/// <summary>
	/// The folder of Server.csproj, searched upwards from the program (or from a test's output).
	/// </summary>
	public static string ProjectDir ()
	{
		for (string d = AppContext.BaseDirectory; d != null; d = Path.GetDirectoryName (d)) {
			if (File.Exists (Path.Combine (d, "Server.csproj")))
				return d;
			if (File.Exists (Path.Combine (d, "stubs", "Server", "Server.csproj")))
				return Path.Combine (d, "stubs", "Server");
		}
		return Directory.GetCurrentDirectory ();
	}

	void Loop ()
	{
		while (listener.IsListening) {
			HttpListenerContext c;
			try {
				c = listener.GetContext ();
			} catch (Exception) {
				return;
			}
			ThreadPool.QueueUserWorkItem (_ => Serve (c));
		}
	}

	class Reply
	{
		public int Status;
		public byte[] Body;
		public string Type;

		public Reply (int status, string text, string type = "text/plain; charset=utf-8")
		{
			Status = status;
			Body = new UTF8Encoding (false).GetBytes (text);
			Type = type;
		}

		public Reply (byte[] body, string type)
		{
			Status = 200;
			Body = body;
			Type = type;
		}

		public static Reply Json (object o)
		{
			return new Reply (200, JsonConvert.SerializeObject (o), "application/json; charset=utf-8");
		}
	}

	void Serve (HttpListenerContext c)
	{
		HttpListenerRequest r = c.Request;
		Reply reply;
		try {
			byte[] body;
			using (MemoryStream ms = new MemoryStream ()) {
				r.InputStream.CopyTo (ms);
				body = ms.ToArray ();
			}
			Dictionary<string, string> p = Params (r, body);
			string path = r.Url.AbsolutePath;
			if (path == "/requestupdate3")
				reply = Update (r, body);
			else if (path == "/appserv.xml")
				reply = AppServ (p);
			else if (path == "/requestappupdate")
				reply = Validate (p);
			else if (path == "/getmap")
				reply = Route (p);
			else if (path == "/upload")
				reply = Upload (r, body);
			else if (path.StartsWith ("/web/"))
				reply = Web (r, path);
			else
				reply = new Reply (404, "not found: " + path);
		} catch (Exception e) {
			reply = new Reply (500, e.GetType ().Name + ": " + e.Message);
		}
		Console.WriteLine (r.HttpMethod + " " + r.Url.PathAndQuery + " -> " + reply.Status + " (" + reply.Body.Length + " bytes)");
		try {
			c.Response.StatusCode = reply.Status;
			c.Response.ContentType = reply.Type;
			c.Response.ContentLength64 = reply.Body.Length;
			c.Response.OutputStream.Write (reply.Body, 0, reply.Body.Length);
			c.Response.Close ();
		} catch (Exception e) {
			Console.WriteLine ("answer failed: " + e.Message);
		}
	}

	/// <summary>
	/// Query values and form body values (both URL-encoded UTF-8) in one map, the body's last; a
	/// gzip or multipart body is left to its endpoint.
	/// </summary>
	static Dictionary<string, string> Params (HttpListenerRequest r, byte[] body)
	{
		Dictionary<string, string> p = new Dictionary<string, string> ();
		string pairs = r.Url.Query.TrimStart ('?');
		if (r.Headers ["gzip-post"] != "yes" && (r.ContentType ?? string.Empty).StartsWith ("application/x-www-form-urlencoded"))
			pairs += "&" + Encoding.UTF8.GetString (body);
		foreach (string pair in pairs.Split ('&', StringSplitOptions.RemoveEmptyEntries)) {
			string[] kv = pair.Replace ('+', ' ').Split ('=', 2);
			p [Uri.UnescapeDataString (kv [0])] = kv.Length > 1 ? Uri.UnescapeDataString (kv [1]) : string.Empty;
		}
		return p;
	}

	static string Get (Dictionary<string, string> p, string key)
	{
		string value;
		return p.TryGetValue (key, out value) ? value.Trim () : string.Empty;
	}

	/// <summary>
	/// The rows of a ';'-separated file in the data folder; lines starting with '#' are comments.
	/// </summary>
	IEnumerable<string[]> Csv (string name, int columns)
	{
		foreach (string line in File.ReadAllLines (Path.Combine (data, name), Encoding.UTF8)) {
			if (line.Trim ().Length > 0 && !line.StartsWith ("#"))
				yield return line.Split (';', columns).Select (s => s.Trim ()).ToArray ();
		}
	}

	/// <summary>
	/// /requestupdate3: the body is the gzip JSON Updater sends. installSubapp (or installBase) asks
	/// for a whole app; otherwise the app and its subapps are compared with status_installed and
	/// only the files whose md5 differs or that are new are sent. 404 means up to date.
	/// </summary>
	Reply Update (HttpListenerRequest r, byte[] body)
	{
		if (r.Headers ["gzip-post"] == "yes") {
			using (MemoryStream ms = new MemoryStream ())
			using (GZipStream zip = new GZipStream (new MemoryStream (body), CompressionMode.Decompress)) {
				zip.CopyTo (ms);
				body = ms.ToArray ();
			}
		}
		JObject req = JObject.Parse (Encoding.UTF8.GetString (body));
		string appid = (string)req ["appid"];
		string sub = (string)req ["installSubapp"];
		RecordClicks (req);

		List<string> apps = new List<string> ();
		if (sub != null) {
			apps.Add (sub);
		} else {
			apps.Add (appid);
			if ((string)req ["installBase"] != "yes" && req ["include_subs"] != null)
				apps.AddRange (req ["include_subs"].Select (t => (string)t).Where (a => !apps.Contains (a)));
		}
		List<string> held = Apps (true);
		apps.RemoveAll (a => !held.Contains (a));
		if (apps.Count == 0)
			return new Reply (404, "no content for " + (sub ?? appid));

		JObject installed = req ["status_installed"] as JObject ?? new JObject ();
		List<string> changed = new List<string> ();
		long timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds ();
		byte[] dat = Packer.Pack (content, apps, sub ?? (apps.Contains (appid) ? appid : apps [0]), timestamp, (name, md5) => {
			if ((string)installed [name] == md5)
				return false;
			changed.Add (name);
			return true;
		});
		if (changed.Count == 0)
			return new Reply (404, "up to date");
		Console.WriteLine ("update " + string.Join (",", apps) + " at " + timestamp + ": " + string.Join (", ", changed));
		return new Reply (dat, "application/octet-stream");
	}

	/// <summary>
	/// Appends the click counts (pages) of an update request to clicks.csv in the data folder. The
	/// app resends its counts until an update is delivered, so each line keeps its updateid.
	/// </summary>
	void RecordClicks (JObject req)
	{
		JObject pages = req ["pages"] as JObject;
		if (pages == null || pages.Count == 0)
			return;
		string file = Path.Combine (data, "clicks.csv");
		StringBuilder sb = new StringBuilder ();
		if (!File.Exists (file))
			sb.Append ("# Click counts sent with /requestupdate3 (written by the server stand-in)\n# time;appid;updateid;view;count\n");
		foreach (KeyValuePair<string, JToken> kv in pages)
			sb.Append (DateTime.Now.ToString ("s") + ";" + req ["appid"] + ";" + req ["updateid"] + ";" + kv.Key + ";" + kv.Value + "\n");
		lock (fileLock)
			File.AppendAllText (file, sb.ToString ());
	}

	/// <summary>
	/// The app IDs of the content folder (its folders that hold app_plist.xml), valid ones only
	/// unless evenInvalid.
	/// </summary>
	List<string> Apps (bool evenInvalid)
	{
		return Directory.GetDirectories (content).Select (Path.GetFileName)
			.Where (a => File.Exists (Path.Combine (content, a, "app_plist.xml")) && (evenInvalid || Check (a) == null))
			.OrderBy (a => a, StringComparer.Ordinal).ToList ();
	}

	/// <summary>
	/// null when the app's content is valid: app_plist.xml is XML, its root's id is the folder name
	/// and every .png/.jpg it names lies beside it. Otherwise what is wrong.
	/// </summary>
	string Check (string app)
	{
		string dir = Path.Combine (content, app);
		XDocument doc;
		try {
			doc = XDocument.Load (Path.Combine (dir, "app_plist.xml"));
		} catch (Exception e) {
			return e.Message;
		}
		string id = (string)doc.Root.Attribute ("id");
		if (id != null && id != app)
			return "root id " + id + " is not " + app;
		List<string> missing = doc.Descendants ().SelectMany (e => e.Attributes ()).Select (a => a.Value)
			.Where (v => (v.EndsWith (".png") || v.EndsWith (".jpg")) && !v.Contains (":") && !File.Exists (Path.Combine (dir, v)))
			.Distinct ().ToList ();
		return missing.Count == 0 ? null : "missing images: " + string.Join (", ", missing);
	}

	/// <summary>
	/// /requestappupdate: validates the app named by validatethis, or every app; answers a JSON map
	/// app -> "ok" or the fault.
	/// </summary>
	Reply Validate (Dictionary<string, string> p)
	{
		string one = Get (p, "validatethis");
		if (one.Length > 0 && !Apps (true).Contains (one))
			return new Reply (404, "unknown app " + one);
		Dictionary<string, string> report = new Dictionary<string, string> ();
		foreach (string app in one.Length > 0 ? new List<string> { one } : Apps (true))
			report [app] = Check (app) ?? "ok";
		return Reply.Json (report);
	}

	/// <summary>
	/// /upload (MultipartUpload): stores the text fields in fields.txt and every file part as its
	/// own file, in a new folder under uploads/ in the data folder.
	/// </summary>
	Reply Upload (HttpListenerRequest r, byte[] body)
	{
		string boundary = HeaderUtilities.RemoveQuotes (MediaTypeHeaderValue.Parse (r.ContentType).Boundary).Value;
		MultipartReader reader = new MultipartReader (boundary, new MemoryStream (body));
		string dir = Path.Combine (data, "uploads", DateTime.Now.ToString ("yyyyMMdd-HHmmss") + "-" + Interlocked.Increment (ref uploads));
		Directory.CreateDirectory (dir);
		StringBuilder fields = new StringBuilder ();
		int fieldCount = 0, fileCount = 0;
		MultipartSection section;
		while ((section = reader.ReadNextSectionAsync ().Result) != null) {
			ContentDispositionHeaderValue cd = ContentDispositionHeaderValue.Parse (section.ContentDisposition);
			string name = HeaderUtilities.RemoveQuotes (cd.Name).Value;
			byte[] value;
			using (MemoryStream ms = new MemoryStream ()) {
				section.Body.CopyTo (ms);
				value = ms.ToArray ();
			}
			string type = section.ContentType ?? "text/plain";
			if (cd.FileName.HasValue || !type.StartsWith ("text/")) {
				string ext = Path.GetExtension (HeaderUtilities.RemoveQuotes (cd.FileName).Value ?? string.Empty);
				if (ext.Length == 0)
					ext = value.Length > 1 && value [0] == 0xFF && value [1] == 0xD8 ? ".jpg" : ".bin";
				File.WriteAllBytes (Path.Combine (dir, Path.GetFileName (name) + ext), value);
				fileCount++;
			} else {
				fields.Append (name + "=" + Encoding.UTF8.GetString (value) + "\n");
				fieldCount++;
			}
		}
		File.WriteAllText (Path.Combine (dir, "fields.txt"), fields.ToString ());
		return new Reply (200, "stored " + fieldCount + " fields and " + fileCount + " files in uploads/" + Path.GetFileName (dir));
	}

	/// <summary>
	/// GET /web/<file> from web/ in the data folder; "{host}" in an HTML page becomes this server's
	/// http://host:port, so its links point back here.
	/// </summary>
	Reply Web (HttpListenerRequest r, string path)
	{
		string file = Path.Combine (data, "web", Path.GetFileName (path));
		if (!File.Exists (file))
			return new Reply (404, "not found: " + path);
		switch (Path.GetExtension (file)) {
		case ".html":
			return new Reply (200, File.ReadAllText (file).Replace ("{host}", "http://" + r.Url.Authority), "text/html; charset=utf-8");
		case ".ics":
			return new Reply (File.ReadAllBytes (file), "text/calendar; charset=utf-8");
		default:
			return new Reply (File.ReadAllBytes (file), "application/octet-stream");
		}
	}
}
