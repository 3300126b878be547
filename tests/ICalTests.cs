/*
 * Checks the iCalendar parser end to end. Parse wraps event lines in a calendar that also carries
 * a Europe/Berlin time zone, joins them with CRLF and parses the text; Day formats the events of
 * one day as summary, UTC start and UTC end. The tests compare these strings across summer time,
 * floating and all-day values, recurrence rules and extra dates, folded and escaped lines, and
 * error cases. A few checks call value types directly, such as the UTC offset and the geographic
 * position.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using iCalLibrary;
using iCalLibrary.Component;
using iCalLibrary.DataType;
using iCalLibrary.Parameter;
using iCalLibrary.Property;
using Xunit;

namespace tests
{
    /// <summary>iCalLibrary: parsing .ics text into calendars and their day queries.</summary>
    public class ICalTests
    {
        /// <summary>
        /// Summer time starts on the last Sunday of March and ends on the last Sunday of October;
        /// the earliest DTSTART here, 1981, bounds the times this zone can convert.
        /// </summary>
        static readonly string[] Berlin = {
            "BEGIN:VTIMEZONE", "TZID:Europe/Berlin",
            "BEGIN:DAYLIGHT", "TZOFFSETFROM:+0100", "TZOFFSETTO:+0200", "DTSTART:19810329T020000",
            "RRULE:FREQ=YEARLY;BYMONTH=3;BYDAY=-1SU", "END:DAYLIGHT",
            "BEGIN:STANDARD", "TZOFFSETFROM:+0200", "TZOFFSETTO:+0100", "DTSTART:19961027T030000",
            "RRULE:FREQ=YEARLY;BYMONTH=10;BYDAY=-1SU", "END:STANDARD",
            "END:VTIMEZONE" };

        static iCalendarCollection Parse(params string[] events)
        {
            var lines = new List<string> { "BEGIN:VCALENDAR", "VERSION:2.0", "PRODID:-//test//EN" };
            lines.AddRange(Berlin);
            lines.AddRange(events);
            lines.Add("END:VCALENDAR");
            return new iCalParser().Parse(string.Join("\r\n", lines) + "\r\n");
        }

        /// <summary>
        /// tz is passed to both the day query and the UTC conversion, and null leaves floating
        /// times as written; each event becomes, for example, Konzert 17:00-04 19:00, with the
        /// end's day of month before its time.
        /// </summary>
        static string Day(iCalendarCollection ics, int year, int month, int day, TimeZoneInfo tz = null)
        {
            return string.Join("; ", ics.GetEventByDay(year, month, day, tz).Select(e =>
                e.Summary.Value.Text + " " + e.GetStartUTC(tz).ToString("HH:mm") + "-" + e.GetEndUTC(tz).ToString("dd HH:mm")));
        }

        [Fact]
        public void ZonedAndWeeklyEventsComeByDayWithTheirUTCTimes()
        {
            var ics = Parse(
                "BEGIN:VEVENT", "DTSTART;TZID=Europe/Berlin:20240704T190000",
                "DTEND;TZID=Europe/Berlin:20240704T210000", "SUMMARY:Konzert", "END:VEVENT",
                // Tuesdays and Thursdays, four times from 26 March: summer time begins on 31 March.
                "BEGIN:VEVENT", "DTSTART;TZID=Europe/Berlin:20240326T100000", "DURATION:PT1H30M",
                "RRULE:FREQ=WEEKLY;BYDAY=TU,TH;COUNT=4", "SUMMARY:Führung",
                "BEGIN:VALARM", "TRIGGER:-PT15M", "DESCRIPTION:Erinnerung", "END:VALARM", "END:VEVENT");

            // 19:00 and 21:00 in Berlin summer time, UTC+2, come out as 17:00 and 19:00 UTC.
            Assert.Equal("Konzert 17:00-04 19:00", Day(ics, 2024, 7, 4));
            Assert.Equal("Führung 09:00-26 10:30", Day(ics, 2024, 3, 26));
            Assert.Equal("Führung 09:00-28 10:30", Day(ics, 2024, 3, 28));
            // Before 31 March, 10:00 in UTC+1 is 09:00 UTC; after the change UTC+2 makes it 08:00.
            // The four occurrences are 26 and 28 March and 2 and 4 April, so 9 April has none, and
            // neither has the Wednesday between.
            Assert.Equal("Führung 08:00-02 09:30", Day(ics, 2024, 4, 2));
            Assert.Equal("Führung 08:00-04 09:30", Day(ics, 2024, 4, 4));
            Assert.Equal("", Day(ics, 2024, 4, 9));
            Assert.Equal("", Day(ics, 2024, 3, 27));
            // The DESCRIPTION inside VALARM belongs to the alarm, not to the event.
            Assert.Null(ics.CalendarList[0].Events[1].Description);
        }

        [Fact]
        public void FoldedLinesAndEscapedTextComeOutWhole()
        {
            // A line starting with a space or a tab continues the one before, with that one
            // character dropped; backslash-comma, backslash-semicolon and backslash-n become
            // comma, semicolon and newline, and the quoted ALTREP keeps its semicolon and colon.
            var ev = Parse(
                "BEGIN:VEVENT", "DTSTART:20240801T100000Z", "SUMMARY:Hafenfest\\, Tag 1",
                "DESCRIPTION;LANGUAGE=de;ALTREP=\"http://example.org/a;b:c\":Eintritt frei\\; Beginn pünkt",
                " lich.\\nBitte Decken mitbri", "\tngen.",
                "LOCATION:Mole 3\\, Sassnitz", "END:VEVENT").GetEventByDay(2024, 8, 1).Single();

            Assert.Equal("Hafenfest, Tag 1", ev.Summary.Value.Text);
            Assert.Equal("Eintritt frei; Beginn pünktlich.\nBitte Decken mitbringen.", ev.Description.Value.Text);
            Assert.Equal("de", ev.Description.Language);
            Assert.Equal("http://example.org/a;b:c", ev.Description.AltRep);
            Assert.Equal("Mole 3, Sassnitz", ev.Location.Value.Text);
            // A trailing Z makes the time UTC, so no zone is needed.
            Assert.Equal(new DateTime(2024, 8, 1, 10, 0, 0, DateTimeKind.Utc), ev.GetStartUTC(null));
        }

        [Fact]
        public void FloatingTimesAndDatesFollowTheirRules()
        {
            var tokyo = TimeZoneInfo.CreateCustomTimeZone("Tokyo", TimeSpan.FromHours(9), "Tokyo", "Tokyo");
            var ics = Parse(
                "BEGIN:VEVENT", "DTSTART:20240801T100000", "SUMMARY:Floating", "END:VEVENT",
                "BEGIN:VEVENT", "DTSTART;TZID=Asia/Nowhere:20240801T120000", "SUMMARY:NoZone", "END:VEVENT",
                "BEGIN:VEVENT", "DTSTART;VALUE=DATE:20240802", "SUMMARY:AllDay", "END:VEVENT");

            // With Tokyo, UTC+9, the floating 10:00 is read as Tokyo time and becomes 01:00 UTC;
            // the unknown TZID Asia/Nowhere is treated the same way, 12:00 to 03:00. Without a
            // zone both keep their written times, and with no DTEND the end equals the start.
            Assert.Equal("Floating 01:00-01 01:00; NoZone 03:00-01 03:00", Day(ics, 2024, 8, 1, tokyo));
            Assert.Equal("Floating 10:00-01 10:00; NoZone 12:00-01 12:00", Day(ics, 2024, 8, 1));
            // A date-only value is not shifted by the zone: it runs from 00:00 on its day to 00:00
            // the next and does not show on 3 August.
            Assert.Equal("AllDay 00:00-03 00:00", Day(ics, 2024, 8, 2, tokyo));
            Assert.Equal("", Day(ics, 2024, 8, 3, tokyo));
        }

        [Fact]
        public void RDatesOnRuleDatesComeOnceAndValuesReadBack()
        {
            // An RDATE on a rule date is one occurrence, not two.
            var ics = Parse("BEGIN:VEVENT", "DTSTART:20240801T100000Z", "RRULE:FREQ=DAILY;COUNT=3",
                "RDATE:20240802T100000Z,20240805T100000Z", "SUMMARY:Markt", "END:VEVENT");
            // COUNT=3 gives 1, 2 and 3 August; the RDATE for 2 August coincides with a rule date,
            // and 5 August is added.
            Assert.Equal("Markt 10:00-02 10:00", Day(ics, 2024, 8, 2));
            Assert.Equal("Markt 10:00-05 10:00", Day(ics, 2024, 8, 5));

            // A UTC offset reads back what it writes.
            var offset = new iCalUTCOffset(new iCalUTCOffset("-0530").ToString());
            // Written back, the offset gains a seconds part, 00.
            Assert.Equal("-053000", offset.ToString());
            Assert.True(offset.IsMinus && offset.Hour == 5 && offset.Minute == 30);

            // GEO has a decimal point whatever the culture.
            var culture = CultureInfo.CurrentCulture;
            try
            {
                // de-DE uses a comma as decimal separator, so a culture-dependent parse could not
                // read 54.5; the culture is restored in finally.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                var geo = new iCalGeographicPosition(new iCalLineContent("GEO:54.5;13.25"), null);
                Assert.Equal(54.5, geo.Latitude);
                Assert.Equal(13.25, geo.Longitude);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ErrorPathsBehaveAsTheFilesSay()
        {
            // An unknown parameter becomes a plain iCalParameter and the line is read as usual.
            var parser = new iCalParser();
            var lines = new List<iCalLineContent>();
            // LineParsed reports each parsed line, and names and parameter keys are lower case in
            // it.
            parser.LineParsed += (sender, e) => lines.Add(e.Content);
            var ics = parser.Parse("BEGIN:VCALENDAR\nBEGIN:VEVENT\nDTSTART:20240801T100000Z\nSUMMARY;X-SEAT=12:Konzert\nEND:VEVENT\nEND:VCALENDAR\n");
            var seat = lines.Single(l => l.Name == "summary").Params["x-seat"];
            Assert.Equal(typeof(iCalParameter), seat.GetType());
            Assert.Equal("12", seat.Value());
            Assert.Equal("Konzert", ics.GetEventByDay(2024, 8, 1).Single().Summary.Value.Text);

            // A zoned time before the zone's first onset has no offset.
            var early = Parse("BEGIN:VEVENT", "DTSTART;TZID=Europe/Berlin:19500101T100000", "SUMMARY:Alt", "END:VEVENT");
            // 1950 lies before the 1981 start of the Berlin rules, so the query throws this plain
            // Exception.
            Assert.Equal("TimeZone Europe/Berlin is not correct", Assert.Throws<Exception>(() => early.GetEventByDay(1950, 1, 1)).Message);

            // Values and lines that are not iCalendar stop the parse.
            Assert.Throws<FormatException>(() => Parse("BEGIN:VEVENT", "DTSTART:2024-08-01", "END:VEVENT"));
            Assert.Throws<FormatException>(() => Parse("BEGIN:VEVENT", "no colon here", "END:VEVENT"));
        }
    }
}
