using System.Xml;

namespace shared_base
{
    /// <summary>
    /// View model for augmented reality page views.
    /// </summary>
    public class AugmentedRealityModel : PageModel
    {
        /// <summary>
        /// Augmented reality page; adds no configuration beyond PageModel.
        /// </summary>
        public AugmentedRealityModel(XmlNode viewNode)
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
