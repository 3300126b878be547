using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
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

        public static Running Server(string contentDir = null)
        {
            string home = ServerMain.ProjectDir();
            return new Running(Copy(Path.Combine(home, "data"), "server-"), contentDir ?? Path.Combine(home, "content"));
        }

        /// <summary>A copy of a folder in the temp folder, without the files whose relative path skip names.</summary>
        public static string Copy(string from, string prefix, Func<string, bool> skip = null)
        {
            string to = Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N"));
            foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string rel = Path.GetRelativePath(from, f);
                if (skip != null && skip(rel)) continue;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(to, rel)));
                File.Copy(f, Path.Combine(to, rel));
            }
            return to;
        }

        /// <summary>A server on 127.0.0.1:8377 that takes connections and never answers.</summary>
        public static TcpListener Stalled()
        {
            var listener = new TcpListener(IPAddress.Loopback, 8377);
            listener.Start();
            return listener;
        }

        /// <summary>The running server stand-in; Data is its own copy of the data folder; Dispose stops it.</summary>
        public sealed class Running : IDisposable
        {
            readonly ServerMain server;
            public readonly string Data;
            public Running(string data, string content) { Data = data; server = ServerMain.Start(8377, data, content); }
            public void Dispose() { server.Stop(); }
        }
    }
}
