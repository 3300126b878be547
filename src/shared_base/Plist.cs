/*
 * Parses an Apple binary property list stored inside a DatResource stream, reading objects on
 * demand by their index in the offset table. The constructor reads the trailer at the end of the
 * plist's byte range and loads the offset table as absolute stream positions. Later reads seek to
 * an entry and decode its marker byte. The class shares the DatResource stream and locks on it in
 * every public method, so readers of other files cannot move the position mid-read. Reusable byte
 * and int buffers and an optional string cache keyed by object index reduce allocations.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

using Android.Content;
using Android.Graphics;

namespace shared_base
{
	/// <summary>
	/// A reader for an apple plist binary file
	/// </summary>
	public class Plist
	{
		public static readonly string PLIST_FILE = "app_plist.xml";

		public Stream Stream { get; private set; }
		public bool AttemptToCacheStrings { get; set; }

		public static string plistNameForAppID(string appID)
		{
			return appID + "_" + PLIST_FILE;
		}

		public string AppID { get; private set; }

		private int offsetsByteSize;
		private int refsByteSize;
		private long offsetCount;
		private long topLevelOffsetIndex;
		private long[] offsetTable;

		/// <summary>
		/// String cache keyed by object index, filled by useCached when AttemptToCacheStrings is
		/// set.
		/// </summary>
		private Dictionary<int, string> stringInstanceMap = new Dictionary<int, string>();

		/// <summary>
		/// Scratch buffers reused across reads. Their contents are valid only until the next read
		/// that uses them.
		/// </summary>
		private byte[] sharedByteBuffer = new byte[2048];
		private int[] sharedIntBuffer = new int[512];

		public Plist(DatResource resource, string appID)
		{
			// we absolutely do not allow the resource's stream
			// to be used by multiple threads, ever ...
			Stream = resource.stream;

			lock (Stream)
			{
				AppID = appID;

				string plistName = plistNameForAppID(appID);
				int plistBegin = resource.getFileOffset(plistName);
				int plistEnd = plistBegin + resource.getFileLength(plistName);
				AppModel.log("plist range: " + plistName + " " + plistBegin + " " + plistEnd);

				initialize(plistBegin, plistEnd);
			}
		}

		private void initialize(int plistBegin, int plistEnd)
		{
			AppModel.log("plist from: " + plistBegin + " length: " + (plistEnd - plistBegin));

			// The trailer's fields after its six unused bytes fill the final 26 bytes: two size
			// bytes, then the object count, top object index and offset table start as 8-byte
			// values.
			Stream.Position = plistEnd - 26;
			offsetsByteSize = readByte(Stream) & 0xff;
			refsByteSize = readByte(Stream) & 0xff;
			offsetCount = readLong(Stream);

			AppModel.log("offsetCount: " + offsetCount);

			offsetTable = new long[(int)offsetCount];
			topLevelOffsetIndex = readLong(Stream);
			long offsetTableStart = readLong(Stream);

			Stream.Position = plistBegin + offsetTableStart;
			// The BufferedStream reads ahead on Stream, leaving its position past the table. Every
			// later read in this class sets Position before reading.
			BufferedStream bufferedOffsetStream = new BufferedStream(Stream, 32768);
			for (int i = 0; i < offsetCount; i++)
			{
				offsetTable[i] = plistBegin + readVariableSizeLong(offsetsByteSize, bufferedOffsetStream);
			}
		}

		public XmlNode getRoot() {
			lock (Stream) {
				return new XmlNode((int)topLevelOffsetIndex, this);
			}
		}

		public int[] getArrayObjectRefs(int r)
		{
			lock (Stream)
			{
				Stream.Position = offsetTable[r];

				byte markerByte = readByte(Stream);
				// Marker layout: the high nibble is the object kind, and the low nibble is the
				// size or the escape value 15. Kinds 0x8 and 0xA are both accepted as arrays here.
				int size = markerByte & 0x0f;
				int kind = (markerByte & 0xff) >> 4;
				if (kind != 0x8 && kind != 0xA)
				{
					AppModel.log("not an array kind! " + kind.ToString("X"));
					return null;
				}

				size = getSize(size);

				return readObjRefArray(size, false);
			}
		}

		public string readStringRef(int r)
		{
			lock (Stream)
			{
				return AttemptToCacheStrings ? useCached(r) : (string)readRef(r);
			}
		}

		/// <summary>
		/// reads the node with the specified id.
		/// </summary>
		public object readRef(int r)
		{
			lock (Stream) {
				Stream.Position = offsetTable[r];

				return read();
			}
		}

		/// <summary>
		/// treats the object identified by r as a dictionary, and reads all key-object refs
		/// it into the passed dictionary.
		/// </summary>
		public void readRefIDsForDictionary(int r, Dictionary<string, int> d)
		{
			lock (Stream)
			{
				Stream.Position = offsetTable[r];

				byte markerByte = readByte(Stream);
				int size = markerByte & 0x0f;
				int kind = (markerByte & 0xff) >> 4;

				switch (kind)
				{
					// Kind 0 leaves d unchanged.
					case 0x0:
						break;
					case 0xD:
						{
							// Refs are read into the shared int buffer: the first size entries are
							// key refs and the next size entries are value refs. Reading a key
							// only parses a string, which does not touch sharedIntBuffer, so the
							// value refs survive the loop.
							size = getSize(size);

							int[] objrefs = readObjRefArray(2 * size, true);
							for (int i = 0; i < size; i++)
							{
								string key = AttemptToCacheStrings ? useCached(objrefs[i]) : (string)readRef(objrefs[i]);
								d[key] = objrefs[i + size];
							}
						}
						break;
					default:
						throw new System.SystemException("dictionary kind expected!");
				}
			}
		}

		private int getSize(int size)
		{
			// A low nibble of 15 means the count follows as an int object. Example: 0x5F 0x10 0x14
			// reads an int marker and then 20, so the ASCII string is 20 bytes.
			return ((size & 15) == 15) ? (int)read() : (size & 15);
		}

		private int[] readObjRefArray(int count, bool sharedBuffer)
		{
			// The shared int buffer is used only when requested and large enough. It can be longer
			// than count, so callers index only up to count.
			int[] objrefs = sharedBuffer && count <= sharedIntBuffer.Length ? sharedIntBuffer : new int[count];

			int byteCount = refsByteSize * count;
			// Small ref blocks are read in one go into sharedByteBuffer and decoded into objrefs
			// before returning. A later string parse that reuses that buffer therefore cannot
			// corrupt the refs.
			if (byteCount > 0 && byteCount <= sharedByteBuffer.Length)
			{
				Files.readFully(Stream, sharedByteBuffer, 0, byteCount);
				MemoryStream buffered = new MemoryStream(sharedByteBuffer, 0, byteCount, false);
				for (int i = 0; i < count; i++)
				{
					objrefs[i] = (int)readVariableSizeLong(refsByteSize, buffered);
				}
			}
			else
			{
				for (int i = 0; i < count; i++)
				{
					objrefs[i] = (int)readVariableSizeLong(refsByteSize, Stream);
				}
			}

			return objrefs;
		}

		private static byte readByte(Stream stream)
		{
			return (byte)stream.ReadByte();
		}

		private static int readInt(Stream stream)
		{
			return Files.readInt32(stream);
		}

		private static int readShort(Stream stream)
		{
			return Files.readInt16(stream);
		}

		private static long readLong(Stream stream)
		{
			return Files.readInt64(stream);
		}

		/// <summary>
		/// The masks turn signed reads into unsigned values. A two-byte 0xFFFF read as -1 becomes
		/// 65535, and a four-byte value widens to long through the uint mask.
		/// </summary>
		private static long readVariableSizeLong(int byteSize, Stream stream)
		{
			switch (byteSize)
			{
				case 1: // byte
					return readByte(stream) & 0xff;
				case 2: // short
					return readShort(stream) & 0xffff;
				case 4: // int
					return readInt(stream) & 0xffffffff;
				case 8: // long
					return readLong(stream);
				default:
					throw new System.SystemException("invalid byte length: " + byteSize);
			}
		}

		private object read()
		{
			byte markerByte = readByte(Stream);
			int size = markerByte & 0x0f;
			int kind = (markerByte & 0xff) >> 4;

			switch (kind)
			{
				case 0x0: //
					// 0x00 is null, 0x08 is false and 0x09 is true. Any other kind-0 marker falls
					// through to null.
					switch (markerByte & 0xff)
					{
						case 0x0:
							return null;
						case 0x8:
							return false;
						case 0x9:
							return true;
					}
					break;
				case 0x1: // int
					// The low nibble is log2 of the byte count: 0, 1, 2 and 3 give 1, 2, 4 and 8
					// bytes; 8-byte integers come back as long.
					switch (size)
					{
						case 0: // one byte
							return (int)readVariableSizeLong(1, Stream);
						case 1: // two bytes
							return (int)readVariableSizeLong(2, Stream);
						case 2: // four bytes
							return (int)readVariableSizeLong(4, Stream);
						case 3: // eight bytes
							return readVariableSizeLong(8, Stream);
						default:
							throw new System.SystemException("invalid byte length: 2 ^ " + size);
					}
				case 0x5: // ascii
					size = getSize(size);
					return size > 0 ? parseBinaryAsciiString(size) : string.Empty;
				case 0x6:// unicode
					size = getSize(size);
					// The count is in UTF-16 code units, so the byte length is twice the count.
					return size > 0 ? parseBinaryUnicodeString(size * 2) : string.Empty;
				case 0xA:// array
					size = getSize(size);
					// Not the shared buffer: a nested array or dictionary element reads its own refs
					// into it before the later elements are reached.
					int[] arrayObjs = readObjRefArray(size, false);
					object[] array = new object[size];
					for (int i = 0; i < size; i++)
					{
						array[i] = readRef(arrayObjs[i]);
					}
					return array;
				case 0xD: // dictionary
					size = getSize(size);
					int[] dictObjs = readObjRefArray(2 * size, false);
					Dictionary<string, object> dict = new Dictionary<string, object>();
					for (int i = 0; i < size; i++)
					{
						string key = AttemptToCacheStrings ? useCached(dictObjs[i]) : (string)readRef(dictObjs[i]);
						dict[key] = readRef(dictObjs[i + size]);
					}
					return dict;
				// Kinds not handled here, such as reals, dates and data, read as null.
				default:
					return null;
			}
			return null;
		}

		private string useCached(int refID)
		{
			string ret = null;
			if (stringInstanceMap.ContainsKey(refID))
			{
				ret = stringInstanceMap[refID];
			}
			else
			{
				ret = (string)readRef(refID);
				stringInstanceMap[refID] = ret;
			}
			return ret;
		}

		private string parseBinaryUnicodeString(int size)
		{
			byte[] buf = size > sharedByteBuffer.Length ? new byte[size] : sharedByteBuffer;
			Files.readFully(Stream, buf, 0, size);
			// Encoding.Unicode reads little-endian UTF-16 while the plist holds big-endian, so
			// each byte pair is swapped in place before decoding.
			if (BitConverter.IsLittleEndian) {
				// UTF-16BE aka UTF-16
				for (int i = 0; i < size; i += 2)
				{
					byte temp = buf[i];
					buf[i] = buf[i + 1];
					buf[i + 1] = temp;
				}
			}

            return System.Text.Encoding.Unicode.GetString(buf, 0, size);
		}

		private string parseBinaryAsciiString(int size)
		{
			byte[] buf = size > sharedByteBuffer.Length ? new byte[size] : sharedByteBuffer;
			Files.readFully(Stream, buf, 0, size);

			return System.Text.Encoding.ASCII.GetString(buf, 0, size);
		}
	}
}
