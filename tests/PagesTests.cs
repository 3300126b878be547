/*
 * Checks how pages render and respond through a scripted Phone driver. Most tests start the app
 * with Open, read the text dump from Screen, and match substrings or regexes. They then tap, type,
 * swipe, long-tap or press dialog buttons and check the next screen or the external intent that
 * was emitted. Other tests call view models directly inside phone.Run, collect results into locals
 * and assert on them afterwards. The bookmark tests pass phone.DataDir to a new App.Start, so the
 * second start reads what the first one stored.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Device;
using shared_base;
using Xunit;

namespace tests
{
    /// <summary>Jobs 3 to 6: plain, list, grid and gallery pages, and bookmarks.</summary>
    public class PagesTests
    {
        /// <summary>
        /// Starts the app on the given data directory (null is passed through as is), taps
        /// Entdecken and then the named row. Each tap must succeed, so a missing row fails here
        /// instead of in a later screen assertion.
        /// </summary>
        static Phone Open(string row, string dataDir = null)
        {
            var phone = App.Start(dataDir);
            Assert.True(phone.Tap("Entdecken"));
            Assert.True(phone.Tap(row));
            return phone;
        }

        /// <summary>
        /// Returns list row titles in screen order, one per #ViewListItemTitle TextView. A dump
        /// with rows "Hotel Seeblick" then "Pension Linde" gives those two strings in that order. A
        /// title containing a double quote is not matched, because the capture excludes quotes.
        /// </summary>
        static string[] Titles(string screen)
        {
            return Regex.Matches(screen, "#ViewListItemTitle \"([^\"]*)\"").Select(m => m.Groups[1].Value).ToArray();
        }

        [Fact]
        public void PlainPageShowsBlocksMarkupImagesAndFiresLinksAndTheChosenTarget()
        {
            var phone = Open("Ortsportrait");
            string screen = phone.Screen();
            Assert.Contains("ImageView #34534558 image 1080x540", screen);
            Assert.Contains("ImageView #3453245 image 88x88 [tap]", screen);
            Assert.Contains("\"Am Strand\"", screen);
            Assert.Contains("\"Baden und Sonnen\"", screen);
            // Each span is shown as kind, begin offset and end offset in the block's text; for
            // example, bold covers offsets 4 to 10.
            Assert.Contains("font sans bold 4-10, font sans italic 15-22, underline 35-39, color #FFCC0000 44-48", screen);
            // The third list span sits one step further in: its pair 42/84 is the pair 0/42
            // shifted by 42.
            Assert.Contains("indent 0/42 12-22, indent 0/42 23-36, indent 42/84 37-54", screen);
            // A cell lists its image first, then a RelativeLayout with the text. The image size
            // (88x88 or 1080x540) tells the two cell kinds apart.
            Assert.Matches("ApCellView\n +ImageView image 88x88\n +RelativeLayout\n +TextView \"Die Konzertmuschel", screen);
            Assert.Matches("ApCellView\n +ImageView image 1080x540\n +RelativeLayout\n +TextView \"Die Promenade", screen);
            Assert.Contains("\"© Kurverwaltung Bad Sollevan\" {font sans 0-28, font sans bold 0-28, align center 0-28}", screen);

            // An e-mail link goes straight to a chooser wrapping a SEND intent with the address as
            // an extra, with no confirmation.
            Assert.True(phone.Tap("info@bad-sollevan.de"));
            Assert.Contains("external: android.intent.action.CHOOSER android.intent.extra.INTENT={android.intent.action.SEND type=plain/text android.intent.extra.EMAIL=info@bad-sollevan.de}", phone.Screen());
            // A phone link asks first, and only Ja leads to DIAL; the dialled number has its space
            // removed.
            Assert.True(phone.Tap("03831 12345"));
            Assert.True(phone.Button("Ja"));
            Assert.Contains("external: android.intent.action.DIAL tel:0383112345", phone.Screen());

            // A link with several targets offers a picker; choosing Öffnungszeiten opens that
            // page.
            Assert.True(phone.Tap("Kurverwaltung erreichen"));
            Assert.Contains("items: Anrufen | Öffnungszeiten", phone.Screen());
            Assert.True(phone.Button("Öffnungszeiten"));
            Assert.Contains("\"Kurverwaltung\"", phone.Screen());
            phone.Back();
            // The image, tapped by its id, reaches the same page, so it carries its own target.
            Assert.True(phone.Tap("#3453245"));
            Assert.Contains("\"Kurverwaltung\"", phone.Screen());
            phone.Back();
            // A web target opens inside the app's web view at the local test server address.
            Assert.True(phone.Tap("Anfahrt und Parken"));
            Assert.Contains("MyWebView #124 http://127.0.0.1:8377/web/seite.html", phone.Screen());
        }

        [Fact]
        public void MarkupParsesSpansIndentsAndNothing()
        {
            // Three spans: a bold span without attributes, a list item with prefix and indent, and
            // a url span whose begin equals its end.
            List<Markup> spans = Markup.parse("[{\"tag\":\"b\",\"begin\":4,\"end\":10},{\"tag\":\"lip\",\"begin\":12,\"end\":22,\"attributes\":{\"prefix\":\"• \",\"indent\":\"2\"}},"
                + "{\"tag\":\"url\",\"begin\":5,\"end\":5,\"attributes\":{\"data\":\"http://x.de\"}}]");
            Assert.Equal(new[] { "b", "lip", "url" }, spans.Select(s => s.Tag));
            Assert.Equal(4, spans[0].Begin);
            Assert.Equal(10, spans[0].End);
            // A span without attributes has null Attributes and still reports a list indent of 0
            // instead of failing.
            Assert.Null(spans[0].Attributes);
            Assert.Equal(0, spans[0].getListItemIndent());
            Assert.Equal("• ", spans[1].Attributes["prefix"]);
            Assert.Equal(2, spans[1].getListItemIndent());
            // Empty is false for the 12-22 span and true for the url span at 5-5.
            Assert.False(spans[1].Empty);
            Assert.True(spans[2].Empty);
            // Null input gives an empty list rather than null or an exception.
            Assert.Empty(Markup.parse(null));
        }

        [Fact]
        public void ListPageShowsRowsSortsAndSearches()
        {
            var phone = Open("Gastgeber");
            string screen = phone.Screen();
            Assert.Contains("menu: Beenden | ic_action_search | ic_fa_sort", screen);
            Assert.Matches("ImageView #ViewListItemIcon image 88x88\n +LinearLayout\n +TextView #ViewListItemTitle \"Hotel Seeblick\"\n +TextView #ViewListItemSubText \"Direkt am Strand\"\n"
                + " +TextView #ViewListItemBadgeText \"ab 120 €\"\n +ImageView #list_item_action_button image=arrow", screen);
            // Before any sort is chosen, the rows appear in alphabetical order.
            Assert.Equal(new[] { "Hotel Seeblick", "Kurhotel Sollevan", "Pension Linde" }, Titles(screen));

            Assert.True(phone.Menu("ic_fa_sort"));
            Assert.Contains("items: Alphabetisch | Preis", phone.Screen());
            // Choosing Preis puts Pension Linde first and Hotel Seeblick last.
            Assert.True(phone.Button("Preis"));
            Assert.Equal(new[] { "Pension Linde", "Kurhotel Sollevan", "Hotel Seeblick" }, Titles(phone.Screen()));

            // Search matches text on each row's target page: "sauna" occurs only on Hotel
            // Seeblick's page.
            Assert.True(phone.Menu("ic_action_search"));
            Assert.True(phone.Type("sauna"));
            Assert.Equal(new[] { "Hotel Seeblick" }, Titles(phone.Screen()));
            // Back ends the search and brings back all rows, still in the price order chosen
            // before searching.
            Assert.True(phone.Back());
            Assert.Equal(new[] { "Pension Linde", "Kurhotel Sollevan", "Hotel Seeblick" }, Titles(phone.Screen()));

            Assert.True(phone.Tap("Kurhotel Sollevan"));
            Assert.Contains("\"Bademantelgang zur Therme.\"", phone.Screen());
        }

        [Fact]
        public void EmptyListHintsOneItemListRedirectsAndEventRowOffersTheCalendar()
        {
            // A list with no items shows the "Keine Inhalte" hint.
            var phone = Open("Neuigkeiten");
            Assert.Contains("TextView \"Keine Inhalte\"", phone.Screen());
            phone.Back();
            // Kurhaus holds a single item, so tapping it lands directly on that item's page.
            Assert.True(phone.Tap("Kurhaus"));
            Assert.Contains("\"Bademantelgang zur Therme.\"", phone.Screen());
            phone.Back();
            Assert.True(phone.Tap("Veranstaltungen"));
            // An event row asks before adding to the calendar. The INSERT intent carries begin and
            // end in epoch milliseconds, 7200000 ms (two hours) apart, plus title, description and
            // location.
            Assert.True(phone.Tap("Kurkonzert"));
            Assert.Contains("Termin im Kalender eintragen?", phone.Screen());
            Assert.True(phone.Button("Ja"));
            Assert.Contains("external: android.intent.action.INSERT content://com.android.calendar/events beginTime=1784394000000 endTime=1784401200000 title=Kurkonzert description=Das Kurorchester spielt. eventLocation=Konzertmuschel", phone.Screen());
        }

        [Fact]
        public void EachSortOrdersTheHosts()
        {
            // Sort results are collected inside phone.Run and asserted only after it returns.
            var phone = App.Start();
            var orders = new Dictionary<string, string>();
            bool alphabetIsDefault = false;
            phone.Run(() => {
                var list = (DynamicListViewModel)AppModel.CurrentApp.lookupView("bad_sollevan_GASTGEBER");
                // The Kurhotel page's point is the reference position for getSorts; the call
                // without a point yields no DistanceSort.
                var kurhotel = AppModel.CurrentApp.lookupView("bad_sollevan_KURHOTEL").getPoint();
                List<TeltatiaSort> sorts = TeltatiaSort.getSorts(list, kurhotel);
                // Single also requires exactly one sort to be marked as default.
                alphabetIsDefault = sorts.Single(s => s.DefaultSort) is AlphabetSort;
                Assert.Empty(TeltatiaSort.getSorts(list).OfType<DistanceSort>());
                foreach (TeltatiaSort sort in sorts)
                {
                    // The items are fetched again for each sort and sorted in place with the sort
                    // as comparer; the title order is recorded under the sort's name.
                    List<ListItemModel> items = list.getListItems();
                    items.Sort(sort);
                    orders[sort.getName()] = string.Join(", ", items.Select(i => i.Title));
                }
                // There is exactly one ExtraSortOptsSort, the price sort. Reversed, it gives
                // Seeblick, Kurhotel, Linde, the same as the alphabetical order on this data.
                var price = sorts.OfType<ExtraSortOptsSort>().Single();
                price.setReverse(true);
                List<ListItemModel> reversed = list.getListItems();
                reversed.Sort(price);
                orders["reverse"] = string.Join(", ", reversed.Select(i => i.Title));
            });
            Assert.True(alphabetIsDefault);
            Assert.Equal("Hotel Seeblick, Kurhotel Sollevan, Pension Linde", orders["Alphabetisch"]);
            // The distance order measured from Kurhotel starts with Kurhotel itself.
            Assert.Equal("Kurhotel Sollevan, Pension Linde, Hotel Seeblick", orders["Entfernung"]);
            Assert.Equal("Pension Linde, Kurhotel Sollevan, Hotel Seeblick", orders["Preis"]);
            Assert.Equal("Hotel Seeblick, Kurhotel Sollevan, Pension Linde", orders["reverse"]);
        }

        [Fact]
        public void ListSearchMatchesTokensWithinOneTextOfTheTargetPage()
        {
            var phone = App.Start();
            ListViewModel list = null;
            phone.Run(() => list = (ListViewModel)AppModel.CurrentApp.lookupView("bad_sollevan_GASTGEBER"));
            // Runs a ListSearch on the list in the app context, then returns the remaining titles
            // sorted by name, so the expectations do not depend on display order.
            System.Func<string, string> search = s => {
                phone.Run(() => new ListSearch(list, s, false, null).begin());
                return string.Join(", ", list.getListItems().Select(i => i.Title).OrderBy(t => t));
            };
            // Matching ignores case: "SAUNA" finds the lower-case text.
            Assert.Equal("Hotel Seeblick", search("SAUNA"));
            Assert.Equal("Hotel Seeblick, Kurhotel Sollevan", search("hotel"));
            // Every +token must match, and per the test name within one text of a page. "Therme"
            // occurs only for Kurhotel and "sauna" only for Seeblick, so combining them matches
            // nothing.
            Assert.Equal("Kurhotel Sollevan", search("+therme +bademantelgang"));
            Assert.Equal("", search("+therme +sauna"));
            // An empty query brings all three hosts back.
            Assert.Equal("Hotel Seeblick, Kurhotel Sollevan, Pension Linde", search(""));
        }

        [Fact]
        public void GridAndTGridPlaceTilesThatFireTheirTargets()
        {
            var phone = Open("Freizeit");
            string screen = phone.Screen();
            // "cell x,y wxh" gives column, row and span in tiles. Therme 0,0 and Kurpark 1,0 fill
            // the first row, and Strand starts the second at 0,1.
            Assert.Matches("FrameLayout #\\d+ cell 0,0 1x1 \\[tap\\]\n +ImageView #\\d+ image 400x400\n +TextView #\\d+ \"Therme\"", screen);
            Assert.Matches("FrameLayout #\\d+ cell 1,0 1x1 \\[tap\\]\n +ImageView #\\d+ image 400x400\n +TextView #\\d+ \"Kurpark\"", screen);
            Assert.Matches("FrameLayout #\\d+ cell 0,1 1x1 \\[tap\\]\n +ImageView #\\d+ image 400x400\n +TextView #\\d+ \"Strand\"", screen);
            Assert.True(phone.Tap("Kurpark"));
            Assert.Contains("\"Der Kurpark\"", phone.Screen());
            // Two Backs: from the Kurpark page to the grid, then from the grid to the Entdecken
            // list.
            phone.Back();
            phone.Back();

            // Ortsplan places tiles over a 960x1600 background at their own positions and sizes:
            // Therme 2x2 at 0,0 and Kurpark 2x1 at 2,1.
            Assert.True(phone.Tap("Ortsplan"));
            screen = phone.Screen();
            Assert.Contains("ImageView image 960x1600", screen);
            Assert.Contains("TextView #3453246 \"Ortsplan\"", screen);
            // The tile images come from Apjava.BackgroundLoading as pressed-state drawables.
            Assert.Matches("FrameLayout #\\d+ cell 0,0 2x2 \\[tap\\]\n +ImageView #\\d+ image=StateListDrawable\n +TextView #\\d+ \"Therme\"", screen);
            Assert.Matches("FrameLayout #\\d+ cell 2,1 2x1 \\[tap\\]\n +ImageView #\\d+ image=StateListDrawable\n +TextView #\\d+ \"Kurpark\"", screen);
            Assert.True(phone.Tap("Therme"));
            Assert.Contains("\"Solebad\"", phone.Screen());
        }

        [Fact]
        public void GalleryPagesShowTheirDotsAndTheInlineGalleryOpensTheGallery()
        {
            // The gallery page opens as its own GalleryActivity, starting on page 1 of 3.
            var phone = Open("Bilder");
            string screen = phone.Screen();
            Assert.Contains("activity GalleryActivity", screen);
            Assert.Matches("page 1/3\n +FrameLayout\n +ImageView image 800x600", screen);
            Assert.True(phone.Swipe(1));
            screen = phone.Screen();
            Assert.Matches("page 2/3\n +FrameLayout\n +ImageView image 800x500", screen);
            // The dots mark the current page: the middle one is white and the others grey.
            Assert.Matches("dot #FF888888\n +ImageView #\\d+ dot #FFFFFFFF\n +ImageView #\\d+ dot #FF888888", screen);
            phone.Back();

            // Rundgang is an inline gallery inside MainActivity; its last image shows a [tap]
            // marker.
            Assert.True(phone.Tap("Rundgang"));
            Assert.True(phone.Swipe(2));
            screen = phone.Screen();
            Assert.Contains("activity MainActivity", screen);
            Assert.Matches("page 3/3\n +FrameLayout\n +ImageView image 600x800 \\[tap\\]", screen);
            Assert.Contains("\"Ein Rundgang durch den Ort\"", screen);
            // The pager's id is read from the dump, and tapping it opens the full gallery.
            string pager = Regex.Match(screen, "ViewPager (#\\d+)").Groups[1].Value;
            Assert.True(phone.Tap(pager));
            Assert.Contains("activity GalleryActivity", phone.Screen());

            // A gallery without images opens empty.
            phone.Run(() => {
                // A gallery node with no children is registered under a new id and fired. The
                // screen must still show a GalleryActivity with a ViewPager, and no crash may be
                // recorded.
                AppModel.CurrentApp.addView("bad_sollevan_LEER_BILDER", new GalleryViewModel(new FakeXmlNode("gallery", "", new[] { "id", "bad_sollevan_LEER_BILDER" })));
                ViewAction.fire("bad_sollevan_LEER_BILDER", true);
            });
            Assert.Matches("activity GalleryActivity\n(.*\n)*.*ViewPager", phone.Screen());
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void BookmarksAreSetListedKeptAndRemovedByLongTap()
        {
            var phone = Open("Ortsportrait");
            // Bookmark two pages, then open Merkliste in a new app start on the same data
            // directory, so the list is built from stored bookmarks.
            Assert.True(phone.Tap("Seite merken"));
            Assert.Contains("toast: Lesezeichen gespeichert", phone.Screen());
            phone.Back();
            Assert.True(phone.Tap("Gastgeber"));
            Assert.True(phone.Tap("Hotel Seeblick"));
            Assert.True(phone.Tap("Seite merken"));

            phone = Open("Merkliste", phone.DataDir);
            Assert.Equal(new[] { "Hotel Seeblick", "Ortsportrait" }, Titles(phone.Screen()));
            // A long tap asks whether to remove the row; Ja removes only that row.
            Assert.True(phone.LongTap("Hotel Seeblick"));
            Assert.Contains("Eintrag entfernen?", phone.Screen());
            Assert.True(phone.Button("Ja"));
            Assert.Equal(new[] { "Ortsportrait" }, Titles(phone.Screen()));
        }

        [Fact]
        public void BookmarksLiveInTheAppSettingsAndUnknownPagesAreSkipped()
        {
            var phone = App.Start();
            List<string> ids = null;
            phone.Run(() => {
                BookmarkListViewModel bookmarks = AppModel.CurrentApp.BookmarkModel;
                // Adding the same id twice and adding an unknown id leaves one ORT item in the
                // list. The settings file still holds both keys, each as "bookmark.<id>" mapped to
                // the id.
                bookmarks.addBookmark("bad_sollevan_ORT");
                bookmarks.addBookmark("bad_sollevan_ORT");
                bookmarks.addBookmark("bad_sollevan_GONE");
                ids = bookmarks.getListItems().Select(i => i.getActionTarget()).ToList();
            });
            Assert.Equal(new[] { "bad_sollevan_ORT" }, ids);
            // Single requires exactly one settings file anywhere below the data directory.
            string settings = File.ReadAllText(Directory.GetFiles(phone.DataDir, "bad_sollevan.settings.json", SearchOption.AllDirectories).Single());
            Assert.Contains("\"bookmark.bad_sollevan_ORT\":\"bad_sollevan_ORT\"", settings);
            Assert.Contains("\"bookmark.bad_sollevan_GONE\":\"bad_sollevan_GONE\"", settings);

            // A restart keeps ORT and drops GONE from the loaded views. After removeBookmark,
            // loadBookmarkViews returns nothing, so the removal reaches storage.
            phone = App.Start(phone.DataDir);
            List<string> kept = null;
            phone.Run(() => {
                kept = BookmarkListViewModel.loadBookmarkViews().Select(v => v.getID()).ToList();
                AppModel.CurrentApp.BookmarkModel.removeBookmark("bad_sollevan_ORT");
                ids = BookmarkListViewModel.loadBookmarkViews().Select(v => v.getID()).ToList();
            });
            Assert.Equal(new[] { "bad_sollevan_ORT" }, kept);
            Assert.Empty(ids);

            // Bookmarks keep the order they were set in, and a move puts one before another.
            phone.Run(() => {
                BookmarkListViewModel bookmarks = AppModel.CurrentApp.BookmarkModel;
                foreach (string id in new[] { "bad_sollevan_ORT", "bad_sollevan_SEEBLICK", "bad_sollevan_KURHOTEL" })
                    bookmarks.addBookmark(id);
                kept = bookmarks.getListItems().Select(i => i.getActionTarget()).ToList();
                // Moving the third item before the second swaps the last two, and the next start
                // loads ORT, KURHOTEL, SEEBLICK, so the moved order is stored.
                bookmarks.moveItemBefore(bookmarks.getListItems()[2], bookmarks.getListItems()[1]);
            });
            Assert.Equal(new[] { "bad_sollevan_ORT", "bad_sollevan_SEEBLICK", "bad_sollevan_KURHOTEL" }, kept);
            phone = App.Start(phone.DataDir);
            phone.Run(() => ids = BookmarkListViewModel.loadBookmarkViews().Select(v => v.getID()).ToList());
            Assert.Equal(new[] { "bad_sollevan_ORT", "bad_sollevan_KURHOTEL", "bad_sollevan_SEEBLICK" }, ids);
        }
    }
}
