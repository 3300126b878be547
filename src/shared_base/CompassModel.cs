using System.Xml;

namespace shared_base
{
    /// <summary>
    /// View model for compass page views.
    /// </summary>
    public class CompassModel : PageModel
    {
        /// <summary>
        /// Compass page; adds no configuration beyond PageModel.
        /// </summary>
        public CompassModel(XmlNode viewNode)
            : base(viewNode)
        {
        }

        /// <summary>
        /// Always returns an empty string.
        /// </summary>
        public string getMapview()
        {
            return "";
        }          
    }   
}
