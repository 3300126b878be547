/*
 * Page model over a synthetic view node holding only its id.
 */
namespace shared_base
{
    public class SettingsPageModel : PageModel
    {
        public SettingsPageModel(string viewID) : base(new FakeXmlNode("view","", new string[] { "id", viewID }, null))
        {
        }
    }
}
