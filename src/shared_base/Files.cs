using System;
using System.Collections.Generic;
using System.IO;

using Android.Content;
using Android.Content.Res;
using dradavex.android;

namespace shared_base
{
	/// <summary>
	/// Big-endian readers for bundle and plist data, and the app's files: the external files
	/// folder (downloaded bundles and updates), the internal files folder and the packaged assets.
	/// </summary>
	public class Files
	{
		private Context context;

		public Files() : this(MainActivity.ApplicationInstance)
		{
		}

		public Files(Context context)
		{
			this.context = context;
		}

		public static short readInt16(Stream stream)
		{
			byte[] b = readFully(stream, 2);
			return (short)((b[0] << 8) | b[1]);
		}

		public static int readInt32(Stream stream)
		{
			byte[] b = readFully(stream, 4);
			return (b[0] << 24) | (b[1] << 16) | (b[2] << 8) | b[3];
		}

		public static long readInt64(Stream stream)
		{
			byte[] b = readFully(stream, 8);
			long v = 0;
			for (int i = 0; i < 8; i++)
			{
				v = (v << 8) | b[i];
			}
			return v;
		}

		/// <summary>
		/// Reads exactly count bytes; the end of the stream before that throws.
		/// </summary>
		public static void readFully(Stream stream, byte[] buf, int offset, int count)
		{
			while (count > 0)
			{
				int n = stream.Read(buf, offset, count);
				if (n <= 0)
				{
					throw new EndOfStreamException();
				}
				offset += n;
				count -= n;
			}
		}

		public static byte[] readFully(Stream stream, int length)
		{
			byte[] buf = new byte[length];
			readFully(stream, buf, 0, length);
			return buf;
		}

		private string externalDir()
		{
			return context.GetExternalFilesDir(null).AbsolutePath;
		}

		private string internalDir()
		{
			return context.FilesDir.AbsolutePath;
		}

		/// <summary>
		/// File names (not paths) in a folder of the external files; "" is its root.
		/// </summary>
		public List<string> listExternalFilesAt(string subdir)
		{
			List<string> names = new List<string>();
			string dir = Path.Combine(externalDir(), subdir);
			if (Directory.Exists(dir))
			{
				foreach (string file in Directory.GetFiles(dir))
				{
					names.Add(Path.GetFileName(file));
				}
			}
			return names;
		}

		/// <summary>
		/// write: creates or truncates the file for writing. Otherwise the file is opened as a
		/// seekable read stream.
		/// </summary>
		public Stream getExternalFile(string name, bool write, bool read)
		{
			string path = Path.Combine(externalDir(), name);
			if (write)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				return new FileStream(path, FileMode.Create, read ? FileAccess.ReadWrite : FileAccess.Write);
			}
			return new MyStreamRead(path);
		}

		/// <summary>
		/// fromAssets: the packaged asset is copied into the internal files first, since asset
		/// streams cannot seek; the copy is renewed on every call so it always matches the asset.
		/// </summary>
		public Stream getInternalFile(string name, bool fromAssets)
		{
			string path = Path.Combine(internalDir(), name);
			if (fromAssets)
			{
				Directory.CreateDirectory(internalDir());
				string tmp = path + ".tmp";
				using (Stream asset = context.Assets.Open(name, Access.Buffer))
				using (FileStream copy = new FileStream(tmp, FileMode.Create, FileAccess.Write))
				{
					asset.CopyTo(copy);
				}
				File.Move(tmp, path, true);
			}
			return new MyStreamRead(path);
		}

		public void removeExternalFile(string name)
		{
			File.Delete(Path.Combine(externalDir(), name));
		}

		public bool fileExists(string name, bool external)
		{
			return File.Exists(Path.Combine(external ? externalDir() : internalDir(), name));
		}

		public void renameExternalFile(string from, string to)
		{
			File.Move(Path.Combine(externalDir(), from), Path.Combine(externalDir(), to), true);
		}
	}
}
