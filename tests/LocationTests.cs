/*
 * Tests the map, location, near-me search and compass screens of the simulated phone, then the
 * geometry and sorting they use. Positions are fed with phone.Location and read back from
 * State.CurrentLocation; geofence toasts depend on State.GeofencingEnabled, the switch on the
 * Umgebung page, and on AppModel.CurrentApp.LastGeofenceHit. Distances and bearings expected in
 * screen text follow from the coordinates in the constants here, and the same figures recur in the
 * PointInSpace test. Count checks that a toast appears a given number of times.
 */
using System.Collections.Generic;
using shared_base;
using Xunit;

namespace tests
{
    /// <summary>Jobs 8, 9 and 10: maps, location and near-me search, the compass; then the rules they rest on.</summary>
    public class LocationTests
    {
        // The sample content's points: Kurpark, the Seebrücke (geofence 100 m) and the Konzertmuschel.
        const double KurparkLat = 54.0921, KurparkLng = 13.3806;
        const double SeeLat = 54.0975, SeeLng = 13.3890;
        const string Switch = "#123352482";

        /// <summary>
        /// Counts occurrences, overlapping ones included, since each search resumes one character
        /// after the last hit.
        /// </summary>
        static int Count(string text, string part)
        {
            int n = 0;
            for (int i = text.IndexOf(part); i >= 0; i = text.IndexOf(part, i + 1)) n++;
            return n;
        }

        [Fact]
        public void MapListingShowsMarkersAndTheTappedDetailsOpenTheNextView()
        {
            var phone = App.Start();
            Assert.True(phone.Tap("Umgebung"));
            Assert.True(phone.Tap("Karte der Sehenswürdigkeiten"));
            string map = phone.Screen();
            Assert.Contains("activity MapsActivity", map);
            // The listing opens with m1 selected; tapping m0 moves the selection and the detail
            // line to that marker, and tapping the detail opens its page.
            Assert.Contains("marker m1 54.0975,13.389 (selected)", map);
            Assert.Contains("#ViewListItemTitle \"Seebrücke\"", map);
            Assert.True(phone.Tap("m0"));
            map = phone.Screen();
            Assert.Contains("marker m0 54.0918,13.3815 (selected)", map);
            Assert.Contains("#ViewListItemTitle \"Konzertmuschel\"", map);
            Assert.True(phone.Tap("Konzertmuschel"));
            string page = phone.Screen();
            Assert.Contains("activity MainActivity", page);
            Assert.Contains("\"Die Konzertmuschel\"", page);
            // The MAP button of a page with a point: its near views, the page itself selected.
            Assert.True(phone.Menu("ic_action_map"));
            map = phone.Screen();
            // From the Konzertmuschel page the map shows six markers, and m5 at its coordinates is
            // the selected one.
            Assert.Equal(6, Count(map, "marker m"));
            Assert.Contains("marker m5 54.0918,13.3815 (selected)", map);
        }

        [Fact]
        public void RouteAsksTheServerAndOpensDirectionsOrTheInAppMapWhenEmpty()
        {
            using (var server = App.Server())
            {
                var phone = App.Start();
                Assert.True(phone.Tap("Umgebung"));
                Assert.True(phone.Tap("Suche ohne Standort"));
                Assert.True(phone.Type("Ostsee"));
                Assert.True(phone.Tap("Anzeigen"));
                Assert.True(phone.Tap("Seebrücke"));
                phone.Location(KurparkLat, KurparkLng);
                Assert.True(phone.Tap("Route zur Seebrücke"));
                // A route found by the server opens an external directions intent from the current
                // position to the target; 13.3890 prints as 13.389.
                Assert.Contains("external: android.intent.action.VIEW http://maps.google.com/maps?saddr=54.0921,13.3806&daddr=54.0975,13.389", phone.Screen());
                // Berlin lies outside the server's area: no path, so the app shows both ends itself.
                phone.Location(52.52, 13.405);
                Assert.True(phone.Tap("Route zur Seebrücke"));
                string map = phone.Screen();
                Assert.Contains("activity MapsActivity", map);
                Assert.Contains("route 52.52,13.405 54.0975,13.389", map);
            }
        }

        [Fact]
        public void FixesReachTheStateGeofenceToastsOnceAndNearMeListsByDistance()
        {
            var phone = App.Start();
            Assert.True(phone.Tap("Umgebung"));
            // Switch is the id of the geofencing switch on that page; turning it on lets new
            // positions trigger geofence toasts.
            Assert.True(phone.Tap(Switch));
            Assert.Contains("Switch " + Switch + " on", phone.Screen());
            phone.Location(SeeLat, SeeLng);
            Assert.Equal(SeeLat, State.CurrentLocation.Latitude);
            // Moving 0.0001 degrees north, about 11 m, stays inside the 100 m fence; the toast
            // still appears only once.
            phone.Location(SeeLat + 0.0001, SeeLng);
            Assert.Equal(SeeLat + 0.0001, State.CurrentLocation.Latitude);
            Assert.Equal(1, Count(phone.Screen(), "toast: Sie sind an der Seebrücke."));
            Assert.True(phone.Tap("In meiner Nähe"));
            string list = phone.Screen();
            int see = list.IndexOf("\"Seebrücke\""), muschel = list.IndexOf("\"Konzertmuschel\"");
            Assert.True(see > 0 && muschel > see, list);
            // The badges are distances from the current position, 11 m to the Seebrücke and 809 m
            // to the Konzertmuschel, nearer first.
            Assert.Contains("#ViewListItemBadgeText \"11 m\"", list);
            Assert.Contains("#ViewListItemBadgeText \"809 m\"", list);

            // A system dialog pauses and resumes the app: fixes still arrive.
            Assert.True(phone.Pause());
            phone.Location(KurparkLat, KurparkLng);
            Assert.Equal(KurparkLat, State.CurrentLocation.Latitude);
            // Stopped while still connecting, the client stays disconnected: no more fixes.
            phone.Run(() => { var client = dradavex.android.MainActivity.CURRENT.PlayLocation; client.stop(); client.start(); client.stop(); });
            phone.Location(SeeLat, SeeLng);
            Assert.Equal(KurparkLat, State.CurrentLocation.Latitude);
        }

        [Fact]
        public void GeofencingSwitchTurnsOffAndTheChoicePersists()
        {
            var phone = App.Start();
            Assert.True(phone.Tap("Umgebung"));
            Assert.True(phone.Tap(Switch));
            Assert.True(State.GeofencingEnabled);
            // Starting again with the same data directory reloads the stored switch state.
            var again = App.Start(phone.DataDir);
            Assert.True(again.Tap("Umgebung"));
            Assert.Contains("Switch " + Switch + " on", again.Screen());
            Assert.True(again.Tap(Switch));
            Assert.False(State.GeofencingEnabled);
            // With the switch off, a position about 22 m from the Seebrücke, well inside the
            // fence, gives no toast.
            again.Location(SeeLat - 0.0002, SeeLng);
            Assert.DoesNotContain("toast:", again.Screen());
            var third = App.Start(phone.DataDir);
            Assert.True(third.Tap("Umgebung"));
            Assert.Contains("Switch " + Switch + " off", third.Screen());
        }

        [Fact]
        public void NearMeWithoutALocationShowsItsHint()
        {
            var phone = App.Start();
            Assert.True(phone.Tap("Umgebung"));
            Assert.True(phone.Tap("In meiner Nähe"));
            Assert.Contains("TextView \"Derzeitige Position unbekannt\"", phone.Screen());
        }

        [Fact]
        public void NearMeSearchFormListsResultsAndTopCategories()
        {
            var phone = App.Start();
            phone.Location(KurparkLat, KurparkLng);
            Assert.True(phone.Tap("Umgebung"));
            Assert.True(phone.Tap("Umkreissuche"));
            string form = phone.Screen();
            Assert.Contains("Spinner items: Jede Kategorie | Gastgeber | Sehenswert", form);
            Assert.Contains("SeekBar #123 0/30000 (disabled)", form);
            // Any category and no term: the top categories, each a topcat:// search.
            Assert.True(phone.Tap("Anzeigen"));
            Assert.True(phone.Tap("Sehenswert"));
            string found = phone.Screen();
            Assert.Contains("\"Konzertmuschel\"", found);
            Assert.Contains("\"Seebrücke\"", found);
            phone.Back();
            phone.Back();
            Assert.True(phone.Tap("Jede Kategorie"));
            Assert.True(phone.Button("Sehenswert"));
            Assert.True(phone.Type("Ostsee"));
            // Seek sets the slider in metres, and the title shows the chosen distance.
            Assert.True(phone.Seek(500));
            Assert.Contains("\"Umkreissuche\\n500 m\"", phone.Screen());
            // The Seebrücke (813 m away) holds the term but lies outside the distance.
            Assert.True(phone.Tap("Anzeigen"));
            Assert.Contains("toast: Leider nichts gefunden", phone.Screen());
            // At 1000 m the Seebrücke, 813 m from the Kurpark position, is in range; the
            // Konzertmuschel, about 70 m away by its marker, stays out, so the term Ostsee filters
            // as well as the distance.
            Assert.True(phone.Seek(1000));
            Assert.True(phone.Tap("Anzeigen"));
            found = phone.Screen();
            Assert.Contains("\"Seebrücke\"", found);
            Assert.DoesNotContain("\"Konzertmuschel\"", found);
        }

        [Fact]
        public void NearThisListsThePointsAroundThePagesPoint()
        {
            var phone = App.Start();
            Assert.True(phone.Tap("Umgebung"));
            Assert.True(phone.Tap("Suche ohne Standort"));
            // Without a location the form has no distance slider.
            Assert.DoesNotContain("SeekBar", phone.Screen());
            Assert.True(phone.Type("Ostsee"));
            Assert.True(phone.Tap("Anzeigen"));
            Assert.True(phone.Tap("Seebrücke"));
            Assert.True(phone.Tap("In der Nähe der Seebrücke"));
            string list = phone.Screen();
            Assert.Contains("\"In der Nähe\"", list);
            // Distances here are measured from the Seebrücke itself: 0 m to its own entry and 801
            // m to the Konzertmuschel.
            Assert.Contains("#ViewListItemBadgeText \"0 m\"", list);
            Assert.Contains("#ViewListItemBadgeText \"801 m\"", list);
        }

        [Fact]
        public void CompassArrowTurnsWithBearingMinusHeadingAndATapClosesIt()
        {
            var phone = App.Start();
            phone.Location(KurparkLat, KurparkLng);
            Assert.True(phone.Tap("Umgebung"));
            Assert.True(phone.Tap("In meiner Nähe"));
            Assert.True(phone.Tap("Seebrücke"));
            Assert.True(phone.Tap("Kompass zur Seebrücke"));
            Assert.Contains("activity CompassActivity", phone.Screen());
            phone.Heading(0);
            // The arrow turns by bearing minus heading: 42.4 - 0 = 42.4 degrees, and at heading 90
            // it is 42.4 - 90 = -47.6.
            Assert.Contains("ImageView image 96x96 rotation=42.4", phone.Screen());
            phone.Heading(90);
            Assert.Contains("rotation=-47.6", phone.Screen());
            Assert.True(phone.Tap("CompassFrameLayout"));
            string page = phone.Screen();
            Assert.Contains("activity MainActivity", page);
            Assert.Contains("\"Die Seebrücke\"", page);
        }

        [Fact]
        public void PointInSpaceDistanceBearingAndDistanceText()
        {
            var origin = new PointInSpace(0.0, 0.0);
            // One degree of longitude on the equator; 111195 m matches an arc of one degree on a
            // sphere of radius 6371 km, and precision 0 rounds to whole metres.
            Assert.Equal(111195, origin.getDistanceInMeters(new PointInSpace(0.0, 1.0)), 0);
            Assert.Equal(0, origin.getDistanceInMeters(origin));
            var p = new PointInSpace("54.0975", "13.3890");
            Assert.Equal(813, p.getDistanceInMeters(new PointInSpace(KurparkLat, KurparkLng)), 0);
            // Bearings are measured clockwise from north: north 0, east 90, south 180, west 270.
            foreach (var (lat, lng, bearing) in new[] { (1.0, 0.0, 0.0), (0.0, 1.0, 90.0), (-1.0, 0.0, 180.0), (0.0, -1.0, 270.0) })
            {
                var target = new PointInSpace(lat, lng);
                target.updateBearing(origin);
                Assert.Equal(bearing, target.Bearing, 6);
            }
            p.updateBearing(new PointInSpace(KurparkLat, KurparkLng));
            Assert.Equal(42.4, p.Bearing, 1);
            // Below a kilometre the text is whole metres; 1234 m becomes kilometres with one
            // decimal and a comma.
            Assert.Equal("350 m", PointInSpace.getDistanceInfo(350.4));
            Assert.Equal("1,2 km", PointInSpace.getDistanceInfo(1234));
            Assert.Equal("813 m", p.getDistanceInfo(new PointInSpace(KurparkLat, KurparkLng)));
        }

        [Fact]
        public void GeofenceChecksNeedTwoMetresAndAnAccuracyOfTenMetres()
        {
            var phone = App.Start();
            phone.Run(() => State.GeofencingEnabled = true);
            // Somewhere none of the pages is, so the last check is anchored away from the Seebrücke.
            phone.Location(54.3, 13.7);
            phone.Location(SeeLat, SeeLng);
            Assert.Equal(1, Count(phone.Screen(), "toast: Sie sind an der Seebrücke."));
            // Clearing the last hit lets the same fence toast again for the positions that follow.
            phone.Run(() => AppModel.CurrentApp.LastGeofenceHit = null);
            // 0.000009 degrees is about 1 m, under two metres, so the position is stored but gives
            // no toast.
            phone.Location(SeeLat + 0.000009, SeeLng);
            Assert.Equal(SeeLat + 0.000009, State.CurrentLocation.Latitude);
            Assert.DoesNotContain("toast:", phone.Screen());
            // About 3 m of movement passes the distance rule, but an accuracy of 20 m gives no
            // toast; at 10 m the toast comes.
            phone.Location(SeeLat + 0.000027, SeeLng, 20);
            Assert.DoesNotContain("toast:", phone.Screen());
            phone.Location(SeeLat + 0.000027, SeeLng, 10);
            Assert.Contains("toast: Sie sind an der Seebrücke.", phone.Screen());
            // A fix without accuracy needs only the distance.
            phone.Run(() => {
                AppModel.CurrentApp.LastGeofenceHit = null;
                // Setting CurrentLocation directly gives a point with no accuracy; about 6.7 m
                // from the Seebrücke is then enough.
                State.CurrentLocation = new PointInSpace(SeeLat + 0.00006, SeeLng);
            });
            Assert.Contains("toast: Sie sind an der Seebrücke.", phone.Screen());
        }

        [Fact]
        public void DistanceSortPutsNearerFirstPointlessLastAndPriorityAboveAll()
        {
            // The items carry only an id and a priority, so the started app supplies the pages
            // whose points the ids name.
            App.Start();
            var sort = new DistanceSort(new PointInSpace(SeeLat, SeeLng));
            ListItemModel Item(string id, string priority = "0") =>
                new SpecialListItemModel(new FakeXmlNode("view", "", new[] { "id", id, "priority", priority }, null), null);
            var items = new List<ListItemModel> { Item("bad_sollevan_INFO"), Item("bad_sollevan_KURPARK"), Item("bad_sollevan_SEEBRUECKE"), Item("bad_sollevan_MUSCHEL") };
            items.Sort(sort);
            // Nearest first from the Seebrücke: itself, the Konzertmuschel, the Kurpark; INFO,
            // with no point, comes last.
            Assert.Equal(new[] { "bad_sollevan_SEEBRUECKE", "bad_sollevan_MUSCHEL", "bad_sollevan_KURPARK", "bad_sollevan_INFO" }, items.ConvertAll(i => i.getActionTarget()));
            // A priority of 1 puts an item before a nearer one with priority 0, even when the
            // prioritised item has no point.
            Assert.True(sort.Compare(Item("bad_sollevan_INFO", "1"), Item("bad_sollevan_SEEBRUECKE")) < 0);
            Assert.Equal(0, sort.Compare(Item("bad_sollevan_NOWHERE"), Item("bad_sollevan_SEEBRUECKE")));
        }
    }
}
