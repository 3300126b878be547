using System;
using System.IO;
using System.Reflection;
using Device;
using Xunit;

namespace tests
{
    /// <summary>Starts the app on a fresh phone, and the server stand-in on 127.0.0.1:8377 with a copy of its data folder.</summary>
    static class App
    {
        public static Phone Start(string dataDir = null)
        {
            var phone = new Phone(dataDir);
            Assert.True(phone.Start(), phone.Problem);
            // A fresh app process knows no location until the phone gives one; State keeps it in a static field.
            typeof(shared_base.State).GetField("currentLocation", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return phone;
        }

        public static ServerMain Server(string contentDir = null)
        {
            string home = ServerMain.ProjectDir();
            string data = Path.Combine(Path.GetTempPath(), "server-" + Guid.NewGuid().ToString("N"));
            foreach (string f in Directory.GetFiles(Path.Combine(home, "data"), "*", SearchOption.AllDirectories))
            {
                string to = Path.Combine(data, Path.GetRelativePath(Path.Combine(home, "data"), f));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(f, to);
            }
            return ServerMain.Start(8377, data, contentDir ?? Path.Combine(home, "content"));
        }
    }
}
