/*
 * Drives the app through a simulated phone. Each test starts it with App.Start, then taps, types,
 * picks files or fires links, and asserts on the text dump that Screen returns or on the intents
 * recorded in ExternalIntents. Tests that send data open App.Server in a using block, so the local
 * server runs for the length of the test and its Data folder can be inspected for uploads
 * afterwards. Some steps call model code such as ViewAction.fire or State.openCustomUrl through
 * phone.Run rather than through the UI. The last test runs only in a dev build, gated by a custom
 * Fact attribute.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using shared_base;
using Xunit;

namespace tests
{
    /// <summary>Jobs 15 and 16: actions (call, mail, card, scan, image mail), deep links, language, dev build.</summary>
    public class ActionLinkTests
    {
        /// <summary>
        /// One image file from the sample content serves every picker step in this class; the
        /// gallery entry and the camera entry are both fed the same path.
        /// </summary>
        static readonly string picture = Path.Combine(ServerMain.ProjectDir(), "content", "bad_sollevan", "kurpark.png");

        [Fact]
        public void ContactActionsDialMailSaveTheCardAndScan()
        {
            var phone = App.Start();
            Assert.True(phone.Tap("Kontakt"));
            // The confirmation dialog shows the number with its space removed, and the dial intent
            // is recorded only after Ja, so the last entry of ExternalIntents is checked after the
            // button.
            Assert.True(phone.Tap("Anrufen: 0381 123456"));
            Assert.Contains("0381123456", phone.Screen());
            Assert.True(phone.Button("Ja"));
            Assert.Contains("android.intent.action.DIAL tel:0381123456", phone.ExternalIntents.Last());
            Assert.True(phone.Tap("E-Mail an die Kurverwaltung"));
            Assert.Contains("EMAIL=info@bad-sollevan.example", phone.ExternalIntents.Last());
            // The mail icon in the menu also sends a mail, and that intent is checked here for its
            // fixed subject.
            Assert.True(phone.Menu("ic_action_email"));
            Assert.Contains("SUBJECT=Anfrage aus der App", phone.ExternalIntents.Last());
            Assert.True(phone.Tap("Visitenkarte speichern"));
            string card = phone.ExternalIntents.Last();
            Assert.Contains("type=text/x-vcard", card);
            // The recorded intent is space separated, with the data URI as its second token; the
            // vCard written there is read back from the local path of that URI.
            Assert.StartsWith("BEGIN:VCARD", File.ReadAllText(new Uri(card.Split(' ')[1]).LocalPath));
            Assert.True(phone.Tap("Code am Schild scannen"));
            phone.Scan("bad_sollevan_KURPARK");
            Assert.Contains("\"Der Kurpark\"", phone.Screen());
            // Back returns to the contact page so the scan entry can be tapped again; a code that
            // matches no page gives only a toast.
            phone.Back();
            Assert.True(phone.Tap("Code am Schild scannen"));
            phone.Scan("kein_bekannter_code");
            Assert.Contains("toast: Code nicht erkannt.", phone.Screen());
        }

        [Fact]
        public void ImageMailAddsEditsRemovesAndUploads()
        {
            // The server must run while the form is sent; afterwards its Data folder holds exactly
            // one upload directory.
            using (var server = App.Server())
            {
                var phone = App.Start();
                Assert.True(phone.Tap("Kontakt"));
                Assert.True(phone.Tap("Schaden melden"));
                Assert.True(phone.Tap("Ort"));
                Assert.True(phone.Type("Kurpark, Brunnen"));
                Assert.True(phone.Button("Ok"));
                Assert.Contains("\"Ort\\nKurpark, Brunnen\"", phone.Screen());
                Assert.True(phone.Tap("Bild auswählen"));
                Assert.True(phone.Pick(picture));
                Assert.True(phone.Tap("Foto aufnehmen"));
                Assert.True(phone.Pick(picture));
                // Two pictures were added, one per picker entry; tapping the second and confirming
                // removes it, so exactly one thumbnail line is left in the dump.
                Assert.True(phone.Tap("image 2"));
                Assert.True(phone.Button("Ja"));
                Assert.Single(phone.Screen().Split('\n').Where(l => l.Contains("ImageView image 320x180")));
                Assert.True(phone.Tap("Meldung absenden"));
                Assert.Contains("toast: Nachricht gesendet", phone.Screen());
                // Form fields are written to fields.txt with a form_ prefix, and images are
                // numbered from image0.
                string upload = Directory.GetDirectories(Path.Combine(server.Data, "uploads")).Single();
                Assert.Contains("form_ort=Kurpark, Brunnen", File.ReadAllText(Path.Combine(upload, "fields.txt")));
                Assert.True(File.Exists(Path.Combine(upload, "image0.jpg")));
            }
        }

        // The form's untouched check: a field edited back to its text and a picture added and removed leave the form untouched.
        [Fact]
        public void UntouchedFormSendsNothingButItsHint()
        {
            var phone = App.Start();
            // A fresh id per run keeps this form apart from any email info another test
            // registered; the models are built from fake nodes inside phone.Run, like every model
            // call here.
            string id = "test" + Guid.NewGuid().ToString("N");
            EmailInfoModel info = null;
            phone.Run(() => {
                var block = new BlockModel(new FakeXmlNode("block", string.Empty, new[] { "email_id", id, "email_empty_message", "Leer." }), null);
                // The field starts with the text alt, so typing alt back later restores its start
                // value.
                var field = new ContentModel(new FakeXmlNode("content", "alt", new[] { "form", "f", "multiline", "0", "label", "Feld" }), block);
                info = EmailInfos.collectAndApply(AppModel.CurrentApp.getID(), block, new System.Collections.Generic.List<ContentModel> { field });
                // Sending a form with no changes shows only its email_empty_message as a toast.
                ViewAction.fire("imagesend://" + id, 0, true, true);
            });
            Assert.Contains("toast: Leer.", phone.Screen());
            phone.Run(() => ViewAction.fire("formedit://" + id + ":f", 0, true, true));
            Assert.True(phone.Type("alt"));
            Assert.True(phone.Button("Ok"));
            phone.Run(() => ViewAction.fire("imageselect://" + id, 0, true, true));
            Assert.True(phone.Pick(picture));
            Assert.Single(info.Images);
            // Removing image 0 asks for confirmation; after it the image list is empty again and,
            // with the field unchanged, Modified stays false.
            phone.Run(() => ViewAction.fire("imageremove://" + id + ":0", 0, true, true));
            Assert.True(phone.Button("Ja"));
            phone.Run(() => ViewAction.fire("imagesend://" + id, 0, true, true));
            Assert.Contains("toast: Leer.", phone.Screen());
            Assert.False(info.Modified);
            phone.Run(() => ViewAction.fire("formedit://" + id + ":f", 0, true, true));
            // Only a text that differs from the start value turns Modified true.
            Assert.True(phone.Type("neu"));
            Assert.True(phone.Button("Ok"));
            Assert.True(info.Modified);
        }

        [Fact]
        public void LinksOpenTheirViewRunningOrAtStartAndOtherAppsFirst()
        {
            var phone = App.Start();
            // A link while the app runs opens the named page; after Beenden the next link starts
            // the app and opens its page at start.
            Assert.True(phone.Link("apbad.sollevan://bad.sollevan_KURPARK"));
            Assert.Contains("\"Der Kurpark\"", phone.Screen());
            Assert.True(phone.Menu("Beenden"));
            Assert.True(phone.Link("apbad.sollevan://bad.sollevan_THERME"));
            Assert.Contains("\"Solebad\"", phone.Screen());
            // The part before the first underscore names the app, here the English one; its page
            // gets an up entry in the menu, which leads back to the first app's home page.
            Assert.True(phone.Link("apbad.sollevan://bad.sollevan.en_PARK"));
            string screen = phone.Screen();
            Assert.Contains("\"The spa park\"", screen);
            Assert.Contains("menu: up", screen);
            Assert.True(phone.Menu("up"));
            Assert.Contains("\"Willkommen in Bad Sollevan\"", phone.Screen());
        }

        // State.openCustomUrl: only the app's prefix, an app id before the first "_", web links become web:// targets.
        [Fact]
        public void CustomUrlsNeedThePrefixAndAnAppIdAndKeepWebLinks()
        {
            var phone = App.Start();
            phone.Screen();
            foreach (string ignored in new[] { "apbadsollevan://bad.sollevan_KURPARK", "bad.sollevan_KURPARK", "apbad.sollevan://KURPARK", "apbad.sollevan://_KURPARK" })
                phone.Run(() => State.openCustomUrl(ignored));
            string screen = phone.Screen();
            Assert.Contains("\"Willkommen in Bad Sollevan\"", screen);
            Assert.DoesNotContain("toast:", screen);
            // Text after ### is opened as a web link in a web view instead of the named page.
            phone.Run(() => State.openCustomUrl("apbad.sollevan://bad.sollevan_KURPARK###http://127.0.0.1:8377/web/index.html"));
            Assert.Contains("MyWebView #124 http://127.0.0.1:8377/web/index.html", phone.Screen());
        }

        // LanguageSupport: the device language picks its base app; a language without a pair gets the default app.
        [Fact]
        public void DeviceLanguagePicksTheBaseAppAndOthersGetTheDefault()
        {
            foreach (var (language, welcome) in new[] { ("en", "Welcome to Bad Sollevan"), ("fr", "Willkommen in Bad Sollevan") })
            {
                // Each language gets a new phone, with the language set before Start; Problem
                // supplies the failure text when the start fails.
                var phone = new Device.Phone();
                phone.SetLanguage(language);
                Assert.True(phone.Start(), phone.Problem);
                Assert.Contains("\"" + welcome + "\"", phone.Screen());
            }
            // The languages attribute pairs language codes with app ids; a space after a comma is
            // accepted, and fr with an empty id falls back to the app's own id, a.
            var table = new LanguageSupport(new FakeXmlNode("app", string.Empty, new[] { "id", "a", "languages", "de:a, en:b,fr:" }));
            Assert.Equal("b", table.getAppID("en"));
            Assert.Equal("a", table.getAppID("fr"));
        }

        // Runs only in the dev build: dotnet build tests/tests.csproj -p:DevApp=true (then build normally again).
        [DevBuildFact]
        public void DevBuildToastsAndItsMenuListsInstallsAndValidates()
        {
            // Console output is redirected only around the validation tap to capture its log, and
            // restored in finally so a failing assertion cannot leave it redirected.
            using var server = App.Server();
            var output = Console.Out;
            var log = new StringWriter();
            try
            {
                var phone = App.Start();
                Assert.Contains("toast: TestApp: 1.0", phone.Screen());
                Assert.True(phone.Menu("ic_action_settings"));
                Console.SetOut(log);
                Assert.True(phone.Tap("Alle Apps Validieren"));
                Console.SetOut(output);
                Assert.Contains("dradavex: success", log.ToString());
                Assert.True(phone.Tap("App Auswählen"));
                // Choosing another app asks for a restart and stores the choice in a single
                // devapp.dat somewhere under the data directory.
                Assert.True(phone.Tap("bad_sollevan_en"));
                Assert.Contains("toast: Neustart erforderlich", phone.Screen());
                Assert.Single(Directory.GetFiles(phone.DataDir, "devapp.dat", SearchOption.AllDirectories));
            }
            finally { Console.SetOut(output); }
        }

        /// <summary>
        /// Without the dev build Setup.DEV_APP is false, and the Skip text makes xunit report the
        /// test as skipped instead of running it.
        /// </summary>
        sealed class DevBuildFactAttribute : FactAttribute
        {
            public DevBuildFactAttribute()
            {
                if (!Setup.DEV_APP) Skip = "needs the dev build (-p:DevApp=true)";
            }
        }
    }
}
