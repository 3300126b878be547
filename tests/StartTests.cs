/*
 * Checks the start screen, tab and back navigation, the ways to end the app, and two app-side
 * guards: ViewAction.fire ignoring a second quick call and popModel keeping the root page. Most
 * tests drive the UI through Tab, Tap, Back and Button and read Screen. The last two run code
 * inside the app with Run.
 */
using System.Linq;
using shared_base;
using Xunit;

namespace tests
{
    /// <summary>Jobs 1 and 2: the start, tabs and navigation.</summary>
    public class StartTests
    {
        [Fact]
        public void StartShowsTabsFromTheMenuItemsAndTheFirstTabsPage()
        {
            var phone = App.Start();
            string screen = phone.Screen();
            Assert.Contains("tabs: [Start] | Info | Therme", screen);
            Assert.Contains("\"Willkommen in Bad Sollevan\"", screen);
            Assert.Contains("\"Kurpark\"", screen);
            Assert.Contains("\"Therme\"", screen);
        }

        [Fact]
        public void TapPushesBackPopsAndBackAtTheRootAsksToLeave()
        {
            var phone = App.Start();
            // Tapping a cell pushes its target page onto the current tab's stack.
            Assert.True(phone.Tap("Kurpark"));
            Assert.Contains("\"Der Kurpark\"", phone.Screen());
            Assert.True(phone.Tap("Weiter zur Therme"));
            Assert.Contains("\"Solebad\"", phone.Screen());
            // Reselecting the shown tab pops it to its root; another tab keeps its own stack.
            Assert.True(phone.Tab(1));
            Assert.Contains("\"Kurverwaltung\"", phone.Screen());
            Assert.True(phone.Tab(0));
            Assert.Contains("\"Solebad\"", phone.Screen());
            // Selecting the tab that is already shown pops its stack back to the root page.
            Assert.True(phone.Tab(0));
            Assert.Contains("\"Willkommen in Bad Sollevan\"", phone.Screen());
            Assert.True(phone.Tap("Kurpark"));
            phone.Back();
            string screen = phone.Screen();
            Assert.Contains("\"Willkommen in Bad Sollevan\"", screen);
            Assert.DoesNotContain("Anwendung verlassen?", screen);
            // The first Back popped Kurpark; at the root, Back asks before leaving.
            phone.Back();
            Assert.Contains("Anwendung verlassen?", phone.Screen());
            Assert.True(phone.Button("Ja"));
            Assert.False(phone.Running);
        }

        [Fact]
        public void ExitMenuItemEndsTheApp()
        {
            var phone = App.Start();
            Assert.True(phone.Menu("Beenden"));
            Assert.False(phone.Running);
        }

        [Fact]
        public void FireIsDebouncedAndUnknownTargetsToast()
        {
            var phone = App.Start();
            // Each starts opposite to its expected value, so a call that did not run fails the
            // asserts.
            bool first = false, second = true;
            phone.Run(() => {
                first = ViewAction.fire("bad_sollevan_INFO");
                // Fired right after the first within the same Run, so it is ignored and returns
                // false; only the Info page opens.
                second = ViewAction.fire("bad_sollevan_THERME");
            });
            Assert.True(first);
            Assert.False(second);
            Assert.Contains("\"Kurverwaltung\"", phone.Screen());
            // An id with no page gives a toast instead of an exception.
            phone.Run(() => ViewAction.fire("bad_sollevan_NOWHERE"));
            Assert.Contains("toast: Nicht gefunden.", phone.Screen());
        }

        [Fact]
        public void PopModelAtTheRootKeepsTheRootPage()
        {
            var phone = App.Start();
            // Both start at -1 so an unrun block cannot pass.
            int popped = -1, left = -1;
            phone.Run(() => {
                // Popping at the root returns 1, and one model stays on tab 0.
                popped = State.getState().Gui.popModel(0);
                left = State.getState().Gui.modelCount(0);
            });
            Assert.Equal(1, popped);
            Assert.Equal(1, left);
        }
    }
}
