/*
 * Opens pages served by App.Server under /web/ in the app's web view and checks back, forward and
 * reload, hand-off to the browser, calendar inserts from .ics links, /route links and the extra
 * request header. OpenWebPage reaches the web view through the Info tab, "Im Netz" and "Termine
 * und Kalender". Screen shows the view as MyWebView #124 with its URL and quoted title, and marks
 * its ImageButtons "(disabled)" or "[tap]". Route.processCustomRouteLinks and
 * MyWebViewClient.getExtraHeaders are also called directly, inside the app through Run, to test
 * which links and hosts they accept.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using dradavex.android;
using shared_base;
using Xunit;

namespace tests
{
    /// <summary>Job 7: web pages, .ics links and /route links (pages served by the server stand-in).</summary>
    public class WebTests
    {
        /// <summary>
        /// Both URLs use the port that App.Server and App.Stalled listen on.
        /// </summary>
        const string Index = "http://127.0.0.1:8377/web/index.html";
        const string Seite = "http://127.0.0.1:8377/web/seite.html";

        static Device.Phone OpenWebPage()
        {
            var phone = App.Start();
            Assert.True(phone.Tab(1));
            Assert.True(phone.Tap("Im Netz"));
            Assert.True(phone.Tap("Termine und Kalender"));
            return phone;
        }

        [Fact]
        public void PageLoadsGoesBackAndForwardAndOpensInTheBrowser()
        {
            using var server = App.Server();
            var phone = OpenWebPage();
            string screen = phone.Screen();
            Assert.Contains("MyWebView #124 " + Index + " \"Bad Sollevan – Veranstaltungen\"", screen);
            // On the first page of the history, back is disabled.
            Assert.Contains("ImageButton #back image=black_left_long (disabled)", screen);
            Assert.True(phone.Tap("Anfahrt und Parken"));
            screen = phone.Screen();
            Assert.Contains(Seite + " \"Anfahrt und Parken\"", screen);
            Assert.Contains("ImageButton #back image=black_left_long [tap]", screen);
            Assert.Contains("ImageButton #forward image=black_right_long (disabled)", screen);
            // The "web" button hands the current URL to the browser as a VIEW intent.
            Assert.True(phone.Tap("web"));
            Assert.Contains("external: android.intent.action.VIEW " + Seite, phone.Screen());
            // Going back enables forward, and "web" then opens the earlier URL.
            Assert.True(phone.Tap("back"));
            screen = phone.Screen();
            Assert.Contains(Index + " \"Bad Sollevan – Veranstaltungen\"", screen);
            Assert.Contains("ImageButton #forward image=black_right_long [tap]", screen);
            Assert.True(phone.Tap("web"));
            Assert.Contains("external: android.intent.action.VIEW " + Index, phone.Screen());
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void IcsLinkIsParsedAndOfferedToTheCalendar()
        {
            using var server = App.Server();
            var phone = OpenWebPage();
            Assert.True(phone.Tap("Termine (Kalender)"));
            Assert.Contains("dialog \"Termin im Kalender eintragen?\"", phone.Screen());
            Assert.True(phone.Button("Ja"));
            // DTSTART;TZID=Europe/Berlin:20260711T180000 is 16:00 UTC (summer time).
            long begin = new DateTimeOffset(2026, 7, 11, 18, 0, 0, TimeSpan.FromHours(2)).ToUnixTimeMilliseconds();
            // The end is 23:00 Berlin summer time, also expressed as UTC+2 in milliseconds.
            long end = new DateTimeOffset(2026, 7, 11, 23, 0, 0, TimeSpan.FromHours(2)).ToUnixTimeMilliseconds();
            // Single requires that exactly one intent was sent, with begin, end, title,
            // description and location taken from the .ics file.
            Assert.Equal("android.intent.action.INSERT content://com.android.calendar/events beginTime=" + begin + " endTime=" + end +
                " title=Sommerfest im Kurpark description=Musik und Feuerwerk am Musikpavillon. eventLocation=Kurpark, Bad Sollevan",
                phone.ExternalIntents.Single());
        }

        [Fact]
        public void EveryWebTargetOpensTheWebView()
        {
            using var server = App.Server();
            var phone = App.Start();
            phone.Tab(1);
            phone.Tap("Im Netz");
            // auto_action view, http:// target (rewritten to web://), openurl://, web://caller###url
            foreach (var (cell, url) in new[] { ("Termine und Kalender", Index), ("Veranstaltungsseite", Index), ("Anreise", Seite), ("Parken", Seite) })
            {
                Assert.True(phone.Tap(cell));
                Assert.Contains("MyWebView #124 " + url + " \"", phone.Screen());
                // Back returns to the list, so the next cell is tapped from the same page.
                Assert.True(phone.Back());
            }
            // No target may end in a toast such as "Nicht gefunden.".
            Assert.DoesNotContain("toast", phone.Screen());
        }

        [Fact]
        public void SlowPageShowsLoadingUntilCancelled()
        {
            var phone = App.Start();
            // The page request never gets an answer, so the view stays loading.
            using var slow = App.Stalled();
            phone.Tab(1);
            phone.Tap("Im Netz");
            phone.Tap("Termine und Kalender");
            string screen = phone.Screen();
            Assert.Contains(Index + " (loading)", screen);
            Assert.Contains("dialog \"Lade ..\" (progress)", screen);
            // Abbruch stops loading, closes the progress dialog and enables reload.
            Assert.True(phone.Button("Abbruch"));
            screen = phone.Screen();
            Assert.Contains(Index + " (stopped)", screen);
            Assert.DoesNotContain("Lade ..", screen);
            Assert.Contains("ImageButton #reload image=black_refresh [tap]", screen);
        }

        [Fact]
        public void CustomLinksAreDispatchedAndOtherLinksOfTheWebContextGetTheAppHeader()
        {
            using var server = App.Server();
            var phone = OpenWebPage();
            // A /route link of the web context: the route from the server, then the map (two points: external directions).
            Assert.True(phone.Tap("Route vom Kurpark nach Kirchdorf"));
            Assert.Contains("external: android.intent.action.VIEW http://maps.google.com/maps?saddr=54.0921,13.3806&daddr=54.1512,13.298", phone.Screen());
            // .ics on any host; /route only on a web context host, with a query.
            bool ics = false, otherHost = true, noQuery = true, otherPath = true, noHost = true;
            phone.Run(() =>
            {
                // The page that serves as the link's context for the calls below.
                var page = AppModel.CurrentApp.lookupView("bad_sollevan_WEB_TERMINE");
                // The host only decides for /route (the server stand-in answers 127.0.0.1 alone, so the file comes from there).
                ics = Route.processCustomRouteLinks(page, "localhost", "/web/termine.ics", null, "http://127.0.0.1:8377/web/termine.ics");
                // localhost is not the web context host here, so /route is not handled.
                otherHost = Route.processCustomRouteLinks(page, "localhost", "/route", "lat=54.1,lng=13.3", "http://localhost:8377/route?lat=54.1,lng=13.3");
                // /route without a query is not handled.
                noQuery = Route.processCustomRouteLinks(page, "127.0.0.1", "/route", null, "http://127.0.0.1:8377/route");
                // An ordinary page path is left to the web view.
                otherPath = Route.processCustomRouteLinks(page, "127.0.0.1", "/web/seite.html", null, Seite);
                // A link with no host is not handled, even with an .ics path.
                noHost = Route.processCustomRouteLinks(page, null, "/x.ics", null, "file:///x.ics");
            });
            Assert.True(ics);
            Assert.Contains("dialog \"Termin im Kalender eintragen?\"", phone.Screen());
            Assert.False(otherHost || noQuery || otherPath || noHost);
            // Requests to the web context host carry AppRequest=1; other hosts get no extra
            // headers (null).
            Assert.Equal("1", MyWebViewClient.getExtraHeaders("http://127.0.0.1:8377/web/seite.html")["AppRequest"]);
            Assert.Null(MyWebViewClient.getExtraHeaders("http://localhost:8377/web/seite.html"));
        }
    }
}
