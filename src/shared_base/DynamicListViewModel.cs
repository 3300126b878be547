namespace shared_base
{
    public class DynamicListViewModel : ListViewModel
    {
        /// <summary>
        /// No reference point, and child models are cached.
        /// </summary>
        public DynamicListViewModel(XmlNode node) : base(node, null, true)
        {
            // nothing to see here
        }
    }
}
