/*
 * Reads a packed resource archive from a seekable stream. The stream holds a 4-byte header length,
 * a UTF-8 JSON header, then file data addressed by the header's offsets. The constructor parses
 * the header once into name-to-offset and name-to-length maps, plus the app IDs, default app and
 * timestamp. getFile, Plist and getMd5Map then seek the same stream, and each locks on it while
 * moving its position. ignorePlist hides an app's plist from lookups and from the md5 map.
 */
using System;
using System.IO;
using System.Text;

using Android.Content;
using Android.Graphics;

using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace shared_base
{
	public class DatResource : IDisposable
	{
		public Stream stream { get; private set; }

		private Dictionary<string, int> fileOffsets;
		private Dictionary<string, int> fileLengths;
		/// <summary>
		/// Absolute position where file data starts, since header offsets are relative to it. With
		/// a 100-byte header it is 4 + 100 + 4 = 108, so a file at offset 10 sits at position 118.
		/// </summary>
		private int dataOffset;
		private Dictionary<string, Plist> plists;

		public string[] AppIDs { get; private set; }
		public string DefaultAppID { get; private set; }
		public long Timestamp { get; private set; }
		/// <summary>
		/// App IDs whose plists ignorePlist has hidden. getMd5Map drops their entries each time it
		/// rebuilds the map.
		/// </summary>
		private List<string> IgnoredPlists { get; set; }

		public DatResource(Stream rawStream)
		{
			if (rawStream == null)
			{
				AppModel.log("null stream!");
			}

			stream = rawStream;
			IgnoredPlists = new List<string>();

			lock (stream)
			{
				fileOffsets = new Dictionary<string, int>();
				fileLengths = new Dictionary<string, int>();
				plists = new Dictionary<string, Plist>();

				stream.Position = 0;
				int headerLen = Files.readInt32(stream);
				AppModel.log("header length: " + headerLen);
				dataOffset = 4 + headerLen + 4;

				byte[] headerBuf = Files.readFully(stream, headerLen);
				string header = new UTF8Encoding(false).GetString(headerBuf);

				Dictionary<string, object> json = JsonConvert.DeserializeObject<Dictionary<string, object>>(header);
				JObject joffsets = (JObject)json["offset"];
				foreach (KeyValuePair<string, JToken> kvp in joffsets)
				{
					// Values go through ToString, so JSON numbers and numeric strings both
					// convert. A non-numeric value throws.
					fileOffsets[kvp.Key] = Convert.ToInt32(kvp.Value.ToString());
				}

				JObject jlengths = (JObject)json["size"];
				foreach (KeyValuePair<string, JToken> kvp in jlengths)
				{
					fileLengths[kvp.Key] = Convert.ToInt32(kvp.Value.ToString());
				}

				if (json.ContainsKey("timestamp"))
				{ // recent dats now have an embedded timestamp
					Timestamp = Convert.ToInt64(json["timestamp"].ToString());
				} else {
					Timestamp = 0;
				}

				AppModel.log("file count: " + fileOffsets.Count);

				JArray appIDs = (JArray)json["apps"];
				string[] appIDStrings = new string[appIDs.Count];
				for (int i = 0; i < appIDStrings.Length; i++)
				{
					appIDStrings[i] = appIDs[i].ToString();
				}
				AppIDs = appIDStrings;
				// apps and app are required: a missing key makes the dictionary indexer throw, and
				// construction fails.
				DefaultAppID = json["app"].ToString();
			}
		}

		/// <summary>
		/// Removes the plist entry from both maps, so hasPlist returns false and getFile treats the
		/// plist as absent. A repeated call for the same ID does nothing.
		/// </summary>
		public void ignorePlist(string appID)
		{
			lock (stream)
			{
				if (!IgnoredPlists.Contains(appID))
				{
					IgnoredPlists.Add(appID);
					string plistName = Plist.plistNameForAppID(appID);
					if (fileOffsets.ContainsKey(plistName))
					{
						fileOffsets.Remove(plistName);
					}
					if (fileLengths.ContainsKey(plistName))
					{
						fileLengths.Remove(plistName);
					}
				}
			}
		}

		/// <summary>
		/// Re-reads and re-parses the header on every call instead of keeping it. It then removes
		/// the plist entries of ignored apps from the md5 object before returning it.
		/// </summary>
		public JObject getMd5Map()
		{
			lock (stream)
			{
				stream.Position = 0;
				int headerLen = Files.readInt32(stream);
				dataOffset = 4 + headerLen + 4;

				byte[] headerBuf = Files.readFully(stream, headerLen);
				string header = new UTF8Encoding(false).GetString(headerBuf);

				Dictionary<string, object> json = JsonConvert.DeserializeObject<Dictionary<string, object>>(header);
				JObject jmd5 = (JObject)json["md5"];
				foreach (string appID in IgnoredPlists)
				{
					string plistName = Plist.plistNameForAppID(appID);
					jmd5.Remove(plistName);
				}

				return jmd5;
			}
		}

		public bool hasPlist(string appID)
		{
			lock (stream)
			{
				return getFileLength(Plist.plistNameForAppID(appID)) >= 0;
			}
		}

		public Plist getPlist(string appID)
		{
			lock (stream)
			{
				// One Plist per app ID is cached, so repeated calls share its string cache and
				// buffers.
				if (!plists.ContainsKey(appID))
				{
					plists[appID] = new Plist(this, appID);
				}
				return plists[appID];
			}
		}

		public byte[] getFile(string file)
		{
			lock (stream)
			{
				int len = getFileLength(file);
				if (len < 0)
				{
					return Setup.IMAGE_NOT_FOUND;
				}

				// getFileOffset already includes dataOffset, so this is an absolute position.
				// DirectAccess is switched on only for the duration of the read, and only on
				// MyStreamRead streams.
				stream.Position = getFileOffset(file);
				if (stream is MyStreamRead) {
					((MyStreamRead)stream).DirectAccess = true;
				}
                byte[] buf = Files.readFully(stream, len);
				if (stream is MyStreamRead) {
					((MyStreamRead)stream).DirectAccess = false;
				}
				return buf;
			}
		}

		public bool containsFile(string file)
		{
			return fileOffsets.ContainsKey(file);
		}

		public int getFileOffset(string file)
		{
			return fileOffsets.ContainsKey(file) ? dataOffset + fileOffsets[file] : -1;
		}

		public int getFileLength(string file)
		{
			return fileLengths.ContainsKey(file) ? fileLengths[file] : -1;
		}

		public void Dispose()
		{
			if (stream != null) {
				stream.Dispose();
				stream = null;
			}
		}
	}
}
