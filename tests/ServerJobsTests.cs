/*
 * Drives the app end to end against the server from App.Server, checking pages filled from server
 * data (news, weather, pharmacies), content updates and a sub-app install. Each test starts a
 * Phone, steps through the UI with Tab, Tap, Button and Menu, and reads the rendered text from
 * Screen, matching quoted labels and the "tabs:", "dialog" and "toast:" lines. Content builds a
 * temp copy of the content folder, edited or without the sub-app, for the server to offer.
 * Installed and Clicked inspect what the phone keeps on disk and in memory. Editing a file under
 * server.Data changes what the running server returns on the next request.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using Device;
using shared_base;
using Xunit;

namespace tests
{
    /// <summary>Jobs 11 and 12: the pages the server fills (news, weather, pharmacies) and content updates and sub-apps.</summary>
    public class ServerJobsTests
    {
        /// <summary>
        /// The update question as one whole line of Screen; tests check it appears, or does not, at
        /// start and on a later start.
        /// </summary>
        const string Dialog = "dialog \"Neue Inhalte verfügbar. Jetzt herunterladen?\"";

        /// <summary>A copy of the sample content; change edits the base app's xml; without the sub-app if asked.</summary>
        static string Content(Func<string, string> change = null, bool withSubapp = true)
        {
            // When withSubapp is false, Copy skips every relative path starting with
            // bad_sollevan_hafen. The server then has no sub-app to deliver, which
            // ServerDownAndNotFoundEndInToastsAndInstallNothing relies on.
            string to = App.Copy(Path.Combine(ServerMain.ProjectDir(), "content"), "content-", rel => !withSubapp && rel.StartsWith("bad_sollevan_hafen"));
            string xml = Path.Combine(to, "bad_sollevan", "app_plist.xml");
            // Only the copy is edited, so the project's content folder stays the same for every
            // other test.
            if (change != null) File.WriteAllText(xml, change(File.ReadAllText(xml)));
            return to;
        }

        /// <summary>
        /// Makes the offered content differ from the installed one in a visible way. After
        /// installing, the Therme tab (Tab(2)) shows 34 instead of 32 degrees.
        /// </summary>
        static string Warmer(string xml) => xml.Replace("Solewasser, 32 Grad", "Solewasser, 34 Grad");

        /// <summary>
        /// Returns bare file names found anywhere under the phone's data folder, so the check
        /// ignores which subfolder holds them. For example, "*.update" finds bad_sollevan_0.update
        /// in the external files folder.
        /// </summary>
        static string[] Installed(Phone phone, string pattern) =>
            Directory.GetFiles(phone.DataDir, pattern, SearchOption.AllDirectories).Select(Path.GetFileName).ToArray();

        /// <summary>The count of views of the Kurpark page the app keeps (Clicks lives as long as the process).</summary>
        static int Clicked(Phone phone)
        {
            string count = null;
            // Clicks is app state, so it is read inside the app through Run. A missing key gives
            // null, which the next line turns into 0.
            phone.Run(() => Clicks.Instance.Values.TryGetValue("bad_sollevan_KURPARK", out count));
            return count == null ? 0 : int.Parse(count);
        }

        [Fact]
        public void NewsWeatherAndPharmacyPagesShowWhatTheServerComputes()
        {
            using (var server = App.Server())
            {
                var phone = App.Start();
                // Tabs count from 0, so 3 is Service in "Start | Info | Therme | Service".
                Assert.True(phone.Tab(3));
                Assert.True(phone.Tap("Verkehr"));
                string screen = phone.Screen();
                Assert.Contains("\"Baustelle Hafenstraße\"", screen);
                // This item must stay off the Verkehr page both before and after the pull.
                Assert.DoesNotContain("Konzert im Kurpark", screen);
                string news = Path.Combine(server.Data, "news.json");
                // Adds a new item as the first array element by replacing "[". This relies on
                // news.json containing a single "[", since Replace changes every occurrence.
                File.WriteAllText(news, File.ReadAllText(news).Replace("[", "[\n{ \"appid\": \"bad_sollevan\", \"channel\": \"verkehr\", \"date\": \"2025-05-11 06:00\", \"title\": \"Sperrung Kurallee\", \"text\": \"Heute gesperrt.\" },"));
                // Pull reloads the shown page from the server. The new item then appears next to
                // the old one rather than replacing it.
                Assert.True(phone.Pull());
                screen = phone.Screen();
                Assert.Contains("\"Sperrung Kurallee\"", screen);
                Assert.Contains("\"Baustelle Hafenstraße\"", screen);
                Assert.DoesNotContain("Konzert im Kurpark", screen);

                Assert.True(phone.Tab(3));
                Assert.True(phone.Tap("Wetter"));
                screen = phone.Screen();
                // In C# source, \\n matches a literal backslash-n, which is how Screen writes line
                // breaks inside quoted text. Each line carries temperature, sky, wind direction,
                // km/h and the Beaufort number with its wording, for example 14 km/h gives 3 Bft.
                Assert.Contains("\"Vormittag 12°C\\nheiter, Wind NW 14 km/h (3 Bft) (schwache Brise)\"", screen);
                Assert.Contains("\"Nachmittag 16°C\\nsonnig, Wind O 5 km/h (1 Bft) (leiser Zug)\"", screen);
                // Only the start of the third-day line is checked.
                Assert.Contains("\"In drei Tagen: ", screen);

                Assert.True(phone.Tab(3));
                Assert.True(phone.Tap("Apotheken"));
                screen = phone.Screen();
                // apo_zeitraum="2": the town's pharmacy on duty today and tomorrow, with call and route buttons
                Assert.Single(Regex.Matches(screen, DateTime.Today.ToString("dd.MM.yyyy") + ": [^\"]*, 1234[56] Bad Sollevan, Tel\\."));
                // Single means exactly one entry per day. The pattern needs the date in
                // dd.MM.yyyy, then one of two postal codes and "Tel.".
                Assert.Single(Regex.Matches(screen, DateTime.Today.AddDays(1).ToString("dd.MM.yyyy") + ": [^\"]*, 1234[56] Bad Sollevan, Tel\\."));
                // Two duty entries give two call buttons and two route buttons.
                Assert.Equal(2, Regex.Matches(screen, " Anrufen\"").Count);
                Assert.Equal(2, Regex.Matches(screen, "\"Anfahrt\"").Count);
                // Crashes holds exceptions the app threw; it must be empty after all these steps.
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void PharmaciesNearMeFollowDistanceAndCountAndCallAndRouteNeedWhatTheyNeed()
        {
            using (var server = App.Server())
            {
                var phone = App.Start();
                phone.Tab(3);
                phone.Tap("Apotheken");
                // App.Start cleared State's location, so the route button has no start point and
                // only toasts.
                Assert.True(phone.Tap("Anfahrt"));
                Assert.Contains("toast: Derzeitige Position unbekannt", phone.Screen());

                phone.Tab(3);
                phone.Tap("Apotheken in der Nähe");
                Assert.Contains("toast: Derzeitige Position unbekannt", phone.Screen());
                // After a position is set, the same tap lists pharmacies by distance from it.
                phone.Location(54.15, 13.30);
                phone.Tap("Apotheken in der Nähe");
                string screen = phone.Screen();
                // apo_nearme with apo_count="2": the nearest two on duty today, Kirchdorf first
                Assert.Matches("12350 Kirchdorf[^\\n]*\\n(.*\\n)*.*1234[56] Bad Sollevan", screen);
                Assert.DoesNotContain("Neuhafen", screen);
                // Takes the number from a button label. With no match, Groups[1].Value is empty
                // and the StartsWith below fails.
                string tel = Regex.Match(screen, "\"(\\+49383\\d+) Anrufen\"").Groups[1].Value;
                Assert.StartsWith("+4938305", tel);
                Assert.True(phone.Tap(tel + " Anrufen"));
                // A call first asks for confirmation; only "Ja" sends the tel: intent.
                Assert.True(phone.Button("Ja"));
                Assert.True(phone.Tap("Anfahrt"));
                Assert.Contains(phone.ExternalIntents, i => i.Contains("tel:" + tel));
                // The start point is the set location printed as 13.3, without the trailing zero.
                // Only the start of the destination is checked.
                Assert.Contains(phone.ExternalIntents, i => i.Contains("maps.google.com/maps?saddr=54.15,13.3&daddr=54.1"));
            }
        }

        [Fact]
        public void UpdateAtStartAsksDownloadsAndReloadsWithTheNewContent()
        {
            // Serving the warmer copy makes the server's content differ from the app's, so the
            // question comes at start.
            using (var server = App.Server(Content(Warmer)))
            {
                var phone = App.Start();
                Assert.Contains(Dialog, phone.Screen());
                Assert.True(phone.Button("Ja"));
                // The download is stored as exactly one .update file named after the app with
                // suffix _0.
                Assert.Equal(new[] { "bad_sollevan_0.update" }, Installed(phone, "*.update"));
                string screen = phone.Screen();
                Assert.Contains("tabs: [Start] | Info | Therme | Service", screen);
                // after the reload the installed md5s match the server: no second question
                Assert.DoesNotContain("Neue Inhalte", screen);
                phone.Tab(2);
                Assert.Contains("\"Warmes Solewasser, 34 Grad.\"", phone.Screen());
            }
        }

        [Fact]
        public void RefreshToolbarSaysCurrentAndKeepsClicksUntilAnUpdateIsDelivered()
        {
            // Declared outside both using blocks, so one app process meets two servers in turn on
            // the same port.
            Phone phone;
            using (App.Server())
            {
                phone = App.Start();
                Assert.DoesNotContain("Neue Inhalte", phone.Screen());
                // Clicks lives for the whole process, so earlier taps may already have counted;
                // the test compares against this value.
                int before = Clicked(phone);
                phone.Tap("Kurpark");
                phone.Tab(3);
                // With unchanged content, refresh only toasts and keeps both the files and the
                // counts.
                Assert.True(phone.Menu("ic_action_refresh"));
                Assert.Contains("toast: Anwendung aktuell.", phone.Screen());
                Assert.Empty(Installed(phone, "*.update"));
                Assert.Equal(before + 1, Clicked(phone));
            }
            using (App.Server(Content(Warmer)))
            {
                // No "Ja" is pressed, so a refresh from the menu installs the new content without
                // asking.
                Assert.True(phone.Menu("ic_action_refresh"));
                Assert.Equal(new[] { "bad_sollevan_0.update" }, Installed(phone, "*.update"));
                // Delivering an update clears the view counts.
                Assert.Equal(0, Clicked(phone));
                phone.Tab(2);
                Assert.Contains("34 Grad", phone.Screen());
            }
        }

        [Fact]
        public void AutoUpdateAtStartDownloadsWithoutAskingOnlyTheFirstTime()
        {
            // The server offers warmer content whose xml also sets initial_auto_update.
            string auto = Content(x => Warmer(x).Replace("xml_version=\"1\"", "xml_version=\"1\" initial_auto_update=\"1\""));
            // a phone whose installed content asks for an update at its first start
            Func<Phone> installed = () => {
                var fresh = new Phone();
                // The phone's external files folder, where the app looks for its installed .update
                // files.
                string ext = Path.Combine(fresh.DataDir, "external", "Android", "data", "com.dradavex.bad_sollevan", "files");
                Directory.CreateDirectory(ext);
                // Preinstalls packed content with initial_auto_update but without Warmer, stamped
                // Packer.BUNDLE_TIMESTAMP + 1, before the app's first start.
                File.WriteAllBytes(Path.Combine(ext, "bad_sollevan_0.update"), Packer.Pack(Content(x => x.Replace("xml_version=\"1\"", "xml_version=\"1\" initial_auto_update=\"1\"")), new[] { "bad_sollevan" }, "bad_sollevan", Packer.BUNDLE_TIMESTAMP + 1));
                // On failure, Phone.Problem becomes the assertion message.
                Assert.True(fresh.Start(), fresh.Problem);
                return fresh;
            };
            using (var server = App.Server(auto))
            {
                var phone = installed();
                string screen = phone.Screen();
                Assert.DoesNotContain("Neue Inhalte", screen);
                // Two .update files: the preinstalled one and the one downloaded without asking.
                Assert.Equal(2, Installed(phone, "*.update").Length);
                phone.Tab(2);
                Assert.Contains("34 Grad", phone.Screen());

                // A second start on the same data folder downloads nothing and shows no toast,
                // because the automatic update happens only at the first start.
                var again = App.Start(phone.DataDir);
                Assert.Equal(2, Installed(again, "*.update").Length);
                Assert.DoesNotContain("toast:", again.Screen());
            }
            // a first start whose update failed stays the only first start: later the update is offered
            var offline = installed();
            using (App.Server(auto))
            {
                // A later start reaching the server gets the question instead of an automatic
                // download.
                var later = App.Start(offline.DataDir);
                Assert.Contains(Dialog, later.Screen());
                Assert.True(later.Button("Ja"));
                Assert.Equal(2, Installed(later, "*.update").Length);
            }
        }

        [Fact]
        public void SubappInstallsOnRequestThenIsPushedAndHomeReturns()
        {
            using (var server = App.Server())
            {
                var phone = App.Start();
                phone.Tab(3);
                // The sub-app is not installed yet, so tapping its cell asks first.
                Assert.True(phone.Tap("Region Hafen"));
                Assert.Contains("dialog \"Region verfügbar. Jetzt installieren?\"", phone.Screen());
                Assert.True(phone.Button("Ja"));
                // The sub-app is saved as a .dat file named after it.
                Assert.Contains("bad_sollevan_hafen.dat", Installed(phone, "*.dat"));
                string screen = phone.Screen();
                Assert.Contains("tabs: [Hafen] | Markt", screen);
                // The sub-app is pushed over the base app and offers "up" to return.
                Assert.Contains("menu: up", screen);
                Assert.Contains("\"Die Fähre nach Kirchdorf legt stündlich ab.\"", screen);
                Assert.True(phone.Menu("up"));
                Assert.Contains("tabs: [Start] | Info | Therme | Service", phone.Screen());
                phone.Tab(3);
                // Once installed, the same tap opens the sub-app without a question.
                Assert.True(phone.Tap("Region Hafen"));
                screen = phone.Screen();
                Assert.DoesNotContain("Region verfügbar", screen);
                Assert.Contains("tabs: [Hafen] | Markt", screen);
            }
        }

        [Fact]
        public void ServerDownAndNotFoundEndInToastsAndInstallNothing()
        {
            // Nothing listens on the port, so no update question appears, and each download below
            // fails with a toast.
            var phone = App.Start();
            Assert.DoesNotContain("dialog", phone.Screen());
            phone.Tab(3);
            phone.Menu("ic_action_refresh");
            Assert.Contains("toast: Download fehlgeschlagen. Connection refused", phone.Screen());
            phone.Tap("Wetter");
            Assert.Contains("toast: Download fehlgeschlagen. Connection refused", phone.Screen());
            phone.Tap("Region Hafen");
            phone.Button("Ja");
            Assert.Contains("toast: Download fehlgeschlagen. Connection refused", phone.Screen());
            // A refused install leaves no .dat behind.
            Assert.Empty(Installed(phone, "bad_sollevan_hafen.dat"));

            // the server holds no sub-app and no forecast for the place: 404
            using (var server = App.Server(Content(withSubapp: false)))
            {
                string wetter = Path.Combine(server.Data, "wetter.csv");
                // Removes the town's weather lines from the server's copy, so the weather request
                // gets 404.
                File.WriteAllLines(wetter, File.ReadAllLines(wetter).Where(l => !l.StartsWith("Bad Sollevan")));
                phone.Tap("Region Hafen");
                phone.Button("Ja");
                // A sub-app missing on the server ends in the same toast as content that is up to
                // date, and nothing is installed.
                Assert.Contains("toast: Anwendung aktuell.", phone.Screen());
                Assert.Empty(Installed(phone, "bad_sollevan_hafen.dat"));
                phone.Tap("Wetter");
                string screen = phone.Screen();
                Assert.Contains("toast: Download fehlgeschlagen. The remote server returned an error: (404) Not Found.", screen);
                // The failed Wetter request leaves the Service tab shown with its cells.
                Assert.Contains("tabs: Start | Info | Therme | [Service]", screen);
                Assert.Contains("\"Region Hafen\"", screen);
            }
            // None of the failures above may throw inside the app.
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void CancelledDownloadInstallsNothing()
        {
            var phone = App.Start();
            // a server that takes the request and never answers
            using (App.Stalled())
            {
                phone.Tab(3);
                phone.Menu("ic_action_refresh");
                Assert.Contains("dialog \"Lade ...\"", phone.Screen());
                // Back during a download asks whether to cancel rather than leaving the page.
                Assert.True(phone.Back());
                Assert.Contains("dialog \"Abbrechen\"", phone.Screen());
                Assert.True(phone.Button("Ja"));
                string screen = phone.Screen();
                Assert.Contains("toast: Gestoppt.", screen);
                Assert.DoesNotContain("Lade ...", screen);
                Assert.Empty(Installed(phone, "*.update"));
                // Cancelling leaves neither an update file nor a partial download.tmp behind.
                Assert.Empty(Installed(phone, "download.tmp"));
            }
            // a download that ends before its dialog opened leaves none open
            var worker = new System.Threading.Thread(() => { ProgressDialog.show("Lade ..."); ProgressDialog.hide(null); });
            worker.Start();
            // Join waits for the thread to finish so Screen sees the final state.
            worker.Join();
            Assert.DoesNotContain("dialog", phone.Screen());
        }
    }
}
