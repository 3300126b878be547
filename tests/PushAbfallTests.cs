/*
 * Tests push polling and waste-collection reminders against a controlled clock. SetTime moves the
 * phone's time, FireAlarms runs the alarms now due and returns a count, and Notifications lists
 * what was shown. Most tests run inside App.Server(); one serves chunked answers from its own
 * HttpListener on the same address after that server is disposed. Other tests drive receivers,
 * PullInfo and AndroidAbfall directly inside phone.Run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using com.dradavex.ruegenapp;
using Device;
using dradavex.android;
using Xunit;

namespace tests
{
    /// <summary>Jobs 13 and 14: push messages and waste-collection reminders.</summary>
    public class PushAbfallTests
    {
        /// <summary>
        /// Text of the newest message the test server sends, which the first poll is expected to
        /// show.
        /// </summary>
        const string Newest = "Heute Abend: Konzert im Kurpark, 19 Uhr.";
        /// <summary>
        /// Computed once from the real date; tests add hours to it so every set time lies on the
        /// next day or later.
        /// </summary>
        static readonly DateTime Tomorrow = DateTime.Today.AddDays(1);

        /// <summary>
        /// Switches to the tab with the given name by its position on the "tabs: " line. Names are
        /// split at " | " and stripped of brackets, so "tabs: [Start] | Abfall" gives Abfall index
        /// 1. An unknown name passes -1 to Tab.
        /// </summary>
        static bool TabNamed(Phone phone, string name)
        {
            string line = phone.Screen().Split('\n').First(l => l.StartsWith("tabs: "));
            var tabs = line.Substring(6).Split(" | ").Select(t => t.Trim('[', ']')).ToList();
            return phone.Tab(tabs.IndexOf(name));
        }

        [Fact]
        public void HourlyPollShowsTheNewMessageOnceAndTheTapOpensTheNewsTab()
        {
            using (var server = App.Server())
            {
                var phone = App.Start();
                // The poll at 10:00 shows the newest message.
                phone.SetTime(Tomorrow.AddHours(10));
                Assert.Equal(1, phone.FireAlarms());
                Assert.Equal(new[] { Newest }, phone.Notifications);
                // The 11:05 poll fires, but the notification list still holds just one entry.
                phone.SetTime(Tomorrow.AddHours(11).AddMinutes(5));
                Assert.Equal(1, phone.FireAlarms());
                Assert.Single(phone.Notifications);
                Assert.True(phone.TapNotification(0));
                Assert.Contains("[News]", phone.Screen());
                // The restarted app finds the alarm and does not register a second one.
                phone.SetTime(Tomorrow.AddHours(12).AddMinutes(10));
                Assert.Equal(1, phone.FireAlarms());
                // After Boot no activity is running, yet the hourly alarm still fires.
                phone.Boot();
                Assert.Contains("(no activity)", phone.Screen());
                phone.SetTime(Tomorrow.AddHours(13).AddMinutes(15));
                Assert.Equal(1, phone.FireAlarms());
                Assert.Empty(phone.Crashes);
            }
            // a server that answers in chunks, with no Content-Length
            var chunked = new System.Net.HttpListener();
            // Uses the same address as App.Server, so it can only start once the using block above
            // has disposed that server.
            chunked.Prefixes.Add("http://127.0.0.1:8377/");
            chunked.Start();
            // The loop serves requests until GetContext throws once the listener is disposed at
            // the end of the using block.
            new System.Threading.Thread(() => {
                try
                {
                    while (true)
                    {
                        // the push poll gets its message; the update check at start finds nothing
                        var c = chunked.GetContext();
                        c.Response.SendChunked = true;
                        if (c.Request.Url.AbsolutePath == "/appserv.xml")
                            c.Response.OutputStream.Write(System.Text.Encoding.UTF8.GetBytes("[{\"date\":\"2099-01-01 10:00\",\"content\":\"Kurkonzert fällt aus.\"}]"));
                        else
                            c.Response.StatusCode = 404;
                        // Close ends each chunked response, which lets the client finish reading
                        // without a Content-Length.
                        c.Response.Close();
                    }
                }
                catch (Exception) { } // stopped
            }).Start();
            using (chunked)
            {
                // A new app start polls this server and shows the message read from the chunked
                // body.
                var again = App.Start();
                again.SetTime(Tomorrow.AddHours(14).AddMinutes(20));
                Assert.Equal(1, again.FireAlarms());
                Assert.Contains("Kurkonzert fällt aus.", again.Notifications);
            }
        }

        [Fact]
        public void WasteRemindersFollowTheSubscriptionAndComeBackAfterBoot()
        {
            using (var server = App.Server())
            {
                var phone = App.Start();
                Assert.True(TabNamed(phone, "Abfall"));
                Assert.True(phone.Tap("Meine Abfuhrtermine"));
                Assert.Contains("\"Noch keine Abfallart abonniert.\"", phone.Screen());
                phone.Back();
                Assert.True(phone.Tap("Restmüll abonnieren"));
                Assert.Contains("dialog \"Benachrichtigung am\"", phone.Screen());
                Assert.True(phone.Button("Am Vortag, 18 Uhr"));
                Assert.Contains("toast: Erfolgreich registriert", phone.Screen());
                Assert.True(phone.Tap("Meine Abfuhrtermine"));
                string list = phone.Screen();
                Assert.Contains("\"Restmüll\"", list);
                Assert.DoesNotContain("Papier", list);
                phone.Boot();
                // The subscription is "the day before at 18". At 18:05 on the 6th, after a boot,
                // the reminder for the 7th shows, but not the one for the 21st and nothing for
                // Papier.
                phone.SetTime(new DateTime(2030, 1, 6, 18, 5, 0));
                phone.FireAlarms();
                var shown = phone.Notifications.ToList();
                Assert.Contains("Restmüll, 07.01.2030", shown);
                Assert.DoesNotContain("Restmüll, 21.01.2030", shown);
                Assert.DoesNotContain(shown, n => n.StartsWith("Papier"));
            }
        }

        [Fact]
        public void NoPollFromTenAtNightToSevenInTheMorning()
        {
            using (var server = App.Server())
            {
                var phone = App.Start();
                // Hours past 23 fall on the day after: 30:59 is 06:59 and 31:00 is 07:00. So 21:59
                // polls, 22:00 through 06:59 do not, and 07:00 polls again.
                var times = new[] { (21, 59, true), (22, 0, false), (30, 59, false), (31, 0, true) };
                foreach (var (hour, minute, polls) in times)
                {
                    phone.SetTime(Tomorrow.AddHours(hour).AddMinutes(minute));
                    // A poll is detected as a new log line ending in ": on alarm", comparing
                    // counts before and after calling OnReceive directly.
                    int before = phone.Log.Count(l => l.EndsWith(": on alarm"));
                    phone.Run(() => new AlarmReceiver().OnReceive(MainActivity.CURRENT, new Intent(MainActivity.CURRENT, typeof(AlarmReceiver))));
                    Assert.Equal(polls, phone.Log.Count(l => l.EndsWith(": on alarm")) > before);
                }
            }
        }

        [Fact]
        public void PollShowsTheNewestMessageNotSeenBeforeAndKeepsTheServerList()
        {
            using (var server = App.Server())
            {
                var phone = App.Start();
                phone.Run(() =>
                {
                    // Stores Newest as already seen. The poll must then show the next unseen
                    // message, and the stored list afterwards holds the server's two messages.
                    PullInfo info = PullInfo.load(MainActivity.CURRENT);
                    info.LastPushMessages = new List<Dictionary<string, string>> { new Dictionary<string, string> { ["date"] = "2025-05-10 08:30", ["content"] = Newest } };
                    info.save();
                });
                phone.SetTime(Tomorrow.AddHours(10));
                phone.FireAlarms();
                Assert.Equal(new[] { "Willkommen in Bad Sollevan! Die Kurkarte gilt ab sofort auch im Bus." }, phone.Notifications);
                int kept = 0;
                phone.Run(() => kept = PullInfo.load(MainActivity.CURRENT).LastPushMessages.Count);
                Assert.Equal(2, kept);
            }
        }

        [Fact]
        public void AtMost64RemindersAreScheduledAndPastOnesAreSkipped()
        {
            using (var server = App.Server())
            {
                var phone = App.Start();
                // code64 starts true, so the assertion fails if the block never assigns it.
                bool code63 = false, code64 = true;
                phone.Run(() =>
                {
                    long now = Java.Lang.JavaSystem.CurrentTimeMillis();
                    var list = new List<shared_base.Notification>();
                    // One reminder a day in the past, plus 70 reminders one hour apart from now
                    // on.
                    list.Add(new shared_base.Notification { Abstime = now - 86400000, Message = "Tonne past" });
                    for (int i = 0; i < 70; i++)
                    {
                        list.Add(new shared_base.Notification { Abstime = now + (i + 1) * 3600000L, Message = "Tonne " + i });
                    }
                    var abfall = new AndroidAbfall(MainActivity.CURRENT);
                    abfall.clearNotifications();
                    abfall.applyNotificationsToSystem(list);
                    var probe = new Intent(MainActivity.CURRENT, typeof(AbfallAlarmReceiver));
                    // With NoCreate, GetBroadcast returns null when no matching pending intent
                    // exists: request code 63 is registered and 64 is not.
                    code63 = PendingIntent.GetBroadcast(MainActivity.CURRENT, 63, probe, PendingIntentFlags.NoCreate) != null;
                    code64 = PendingIntent.GetBroadcast(MainActivity.CURRENT, 64, probe, PendingIntentFlags.NoCreate) != null;
                });
                Assert.True(code63);
                Assert.False(code64);
                // Four days ahead covers all 70 hours, yet only "Tonne 0" to "Tonne 63" appear, in
                // order, and the past one never does.
                phone.SetTime(DateTime.Now.AddDays(4));
                phone.FireAlarms();
                var shown = phone.Notifications.Where(n => n.StartsWith("Tonne")).ToList();
                Assert.Equal(Enumerable.Range(0, 64).Select(i => "Tonne " + i), shown);
            }
        }

        [Fact]
        public void WasteListingsShowOnlySubscribedChannelsAndItemsWithoutChannel()
        {
            var phone = App.Start();
            Assert.True(TabNamed(phone, "Abfall"));
            // With only Papier subscribed, the notes show Papier and Sperrmüll, an item without a
            // channel, but not Restmüll.
            Assert.True(phone.Tap("Papier abonnieren"));
            Assert.True(phone.Button("Am Abholtag, 6 Uhr"));
            Assert.True(phone.Tap("Hinweise zur Abfuhr"));
            string view = phone.Screen();
            Assert.Contains("\"Papier\"", view);
            Assert.Contains("\"Sperrmüll\"", view);
            Assert.DoesNotContain("\"Restmüll\"", view);
            phone.Back();
            // After unsubscribing with Ja, Papier disappears from the notes while Sperrmüll stays.
            Assert.True(phone.Tap("Papier abbestellen"));
            Assert.True(phone.Button("Ja"));
            Assert.True(phone.Tap("Hinweise zur Abfuhr"));
            view = phone.Screen();
            Assert.Contains("\"Sperrmüll\"", view);
            Assert.DoesNotContain("\"Papier\"", view);
        }
    }
}
