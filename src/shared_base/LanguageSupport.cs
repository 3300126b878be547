namespace shared_base
{
    /// <summary>
    /// Picks the base app for the device language from the default app's plist root. Its
    /// attribute "languages" lists "code:appID" pairs, comma-separated, e.g.
    /// languages="de:bad_sollevan,en:bad_sollevan_en". A language without a pair gets the default
    /// app (the root's id).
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
            foreach (string pair in root.getAttribute("languages", string.Empty).Split(','))
            {
                string[] codeAndApp = pair.Split(':');
                if (codeAndApp.Length == 2 && codeAndApp[0].Trim().Equals(twoLetterLanguage) && codeAndApp[1].Trim().Length > 0)
                {
                    return codeAndApp[1].Trim();
                }
            }
            return root.getAttribute("id");
        }
    }
}
