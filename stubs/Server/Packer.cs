// Stands in for the content server's bundle builder: packs the sample content
// stubs/Server/content/<appID>/app_plist.xml (and the files beside it) into the .dat bundle
// the app reads through DatResource. plist-cil writes each app's tree as a binary plist.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Claunia.PropertyList;
using Newtonsoft.Json;

public static class Packer
{
	// The shipped bundle's timestamp: fixed, so packing the same content gives the same file.
	public const long BUNDLE_TIMESTAMP = 1704067200;
	public const string DEFAULT_APP_ID = "bad_sollevan";

	// pack [contentDir [outFile]]: the default app and the apps its "languages" attribute names go
	// into outFile; the other app folders of contentDir are sub-apps, left on the server until the
	// app installs them.
	public static int Run (string[] args)
	{
		string home = ServerMain.ProjectDir ();
		string contentDir = args.Length > 1 ? args [1] : Path.Combine (home, "content");
		string outFile = args.Length > 2 ? args [2] : Path.GetFullPath (Path.Combine (home, "..", "..", "src", "Assets", "app_plist2.dat"));
		List<string> appIDs = new List<string> { DEFAULT_APP_ID };
		string languages = (string)XDocument.Load (Path.Combine (contentDir, DEFAULT_APP_ID, "app_plist.xml")).Root.Attribute ("languages") ?? string.Empty;
		foreach (string pair in languages.Split (',', StringSplitOptions.RemoveEmptyEntries)) {
			string appID = pair.Substring (pair.IndexOf (':') + 1).Trim ();
			if (!appIDs.Contains (appID) && Directory.Exists (Path.Combine (contentDir, appID)))
				appIDs.Add (appID);
		}
		appIDs.Sort (StringComparer.Ordinal);
		Directory.CreateDirectory (Path.GetDirectoryName (Path.GetFullPath (outFile)));
		File.WriteAllBytes (outFile, Pack (contentDir, appIDs, DEFAULT_APP_ID, BUNDLE_TIMESTAMP));
		Console.WriteLine ("packed " + string.Join (", ", appIDs) + " into " + outFile);
		return 0;
	}

	// Layout as DatResource reads it: a big-endian 4-byte header length, the UTF-8 JSON header,
	// 4 bytes (zero), then the files; header offsets count from the end of those 4 bytes.
	// keep (file name, md5 hex), when given, chooses the files that go in.
	public static byte[] Pack (string contentDir, IList<string> appIDs, string defaultAppID, long timestamp, Func<string, string, bool> keep = null)
	{
		var offset = new Dictionary<string, int> ();
		var size = new Dictionary<string, int> ();
		var md5 = new Dictionary<string, string> ();
		var data = new MemoryStream ();
		foreach (KeyValuePair<string, byte[]> file in collect (contentDir, appIDs)) {
			string hex = md5Hex (file.Value);
			if (keep != null && !keep (file.Key, hex))
				continue;
			offset.Add (file.Key, (int)data.Length);
			size.Add (file.Key, file.Value.Length);
			md5.Add (file.Key, hex);
			data.Write (file.Value, 0, file.Value.Length);
		}
		var header = new Dictionary<string, object> {
			{ "offset", offset }, { "size", size }, { "md5", md5 },
			{ "apps", appIDs }, { "app", defaultAppID }, { "timestamp", timestamp }
		};
		byte[] json = new UTF8Encoding (false).GetBytes (JsonConvert.SerializeObject (header));
		var dat = new MemoryStream ();
		writeInt32 (dat, json.Length);
		dat.Write (json, 0, json.Length);
		writeInt32 (dat, 0);
		data.WriteTo (dat);
		return dat.ToArray ();
	}

	// Each app gives "<appID>_app_plist.xml" (binary plist) and the files beside its xml;
	// .jpg and .png files are stored under ".i", the name State.getFile looks up.
	static List<KeyValuePair<string, byte[]>> collect (string contentDir, IList<string> appIDs)
	{
		var files = new List<KeyValuePair<string, byte[]>> ();
		foreach (string appID in appIDs) {
			string dir = Path.Combine (contentDir, appID);
			XElement root = XDocument.Load (Path.Combine (dir, "app_plist.xml")).Root;
			files.Add (new KeyValuePair<string, byte[]> (appID + "_app_plist.xml", BinaryPropertyListWriter.WriteToArray (toNode (root))));
			string[] names = Directory.GetFiles (dir);
			Array.Sort (names, StringComparer.Ordinal);
			foreach (string path in names) {
				string name = Path.GetFileName (path);
				if (name == "app_plist.xml")
					continue;
				string ext = Path.GetExtension (name).ToLowerInvariant ();
				if (ext == ".jpg" || ext == ".png")
					name = Path.GetFileNameWithoutExtension (name) + ".i";
				files.Add (new KeyValuePair<string, byte[]> (name, File.ReadAllBytes (path)));
			}
		}
		return files;
	}

	// One element -> {"TAG", "ATTRIBUTES", "TEXT", "CHILDREN"}; the last three only when present.
	static NSDictionary toNode (XElement e)
	{
		var node = new NSDictionary ();
		node.Add ("TAG", e.Name.LocalName);
		if (e.HasAttributes) {
			var attributes = new NSDictionary ();
			foreach (XAttribute a in e.Attributes ())
				attributes.Add (a.Name.LocalName, a.Value);
			node.Add ("ATTRIBUTES", attributes);
		}
		var text = new StringBuilder ();
		var children = new NSArray ();
		foreach (XNode n in e.Nodes ()) {
			if (n is XText)
				text.Append (((XText)n).Value);
			else if (n is XElement)
				children.Add (toNode ((XElement)n));
		}
		if (text.Length > 0)
			node.Add ("TEXT", text.ToString ());
		if (children.Count > 0)
			node.Add ("CHILDREN", children);
		return node;
	}

	static string md5Hex (byte[] bytes)
	{
		return Convert.ToHexString (MD5.HashData (bytes)).ToLowerInvariant ();
	}

	static void writeInt32 (Stream s, int v)
	{
		s.Write (new byte[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }, 0, 4);
	}
}
