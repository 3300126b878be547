using System.Xml;

namespace shared_base
{
    /// <summary>
    /// Configuration of a Menu (Star) item 
    /// </summary>
    public class MenuItemModel
    {
        /// <summary>
        /// Keeps the configuration node and its target page; both are fixed after construction.
        /// </summary>
        public MenuItemModel(XmlNode node, PageModel page)
        {
            Node = node;
            Page = page;
        }
        /// <summary>
        /// Configuration
        /// </summary>
        public XmlNode Node {
            get;
            private set;
        }
        /// <summary>
        /// Page to navigate to.
        /// </summary>
        public PageModel Page {
            get;
            private set;
        }
        public bool IsNewsItem {
            get;
            set;
        }
        public string getName()
        {
            return Node.getNonEmptyAttribute("visible_name");
        }
        public string getIcon()
        {
            return Node.getNonEmptyAttribute("image");
        }
    }
}
