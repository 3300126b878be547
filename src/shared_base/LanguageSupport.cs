namespace shared_base
{
    /// <summary>
    /// Picks the base app for the device language from the default app's plist root: the root
    /// attribute "lang_&lt;two-letter code&gt;" names the app ID for that language, e.g.
    /// lang_en="bad_sollevan_en". A language without an entry gets the default app (the root's id).
    /// </summary>
    public class LanguageSupport
    {
        private XmlNode root;

        public LanguageSupport(XmlNode rootOfDefaultAppPlist)
        {
            this.root = rootOfDefaultAppPlist;
        }

        public string getAppID(string twoLetterLanguage)
        {
            string appID = root.getNonEmptyAttribute("lang_" + twoLetterLanguage.ToLowerInvariant());
            return appID != null ? appID : root.getAttribute("id");
        }
    }
}
