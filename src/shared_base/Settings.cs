using System.Collections.Generic;
using System.IO;
using Android.Content;
using dradavex.android;
using Newtonsoft.Json;

namespace shared_base
{
    /// <summary>
    /// A named, persistent string dictionary: one JSON file "&lt;name&gt;.json" in the context's
    /// files folder. load() gives a new copy; store() writes the whole dictionary back.
    /// </summary>
    public class Settings
    {
        private static readonly object fileLock = new object();
        private string path;

        /// <summary>
        /// Uses the application context, which MainActivity sets before State is first used.
        /// </summary>
        public Settings(string name) : this(name, MainActivity.ApplicationInstance)
        {
        }

        public Settings(string name, Context context)
        {
            path = Path.Combine(context.FilesDir.AbsolutePath, name + ".json");
        }

        public Dictionary<string, string> load()
        {
            lock (fileLock)
            {
                if (!File.Exists(path))
                {
                    return new Dictionary<string, string>();
                }
                return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path));
            }
        }

        public void store(Dictionary<string, string> values)
        {
            lock (fileLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonConvert.SerializeObject(values));
            }
        }
    }
}
