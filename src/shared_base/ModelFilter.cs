/*
 * A base filter whose include accepts every PageItemModel; subclasses may override it.
 */
namespace shared_base
{
    public class ModelFilter
    {
        public ModelFilter()
        {

        }

        public virtual bool include(PageItemModel model)
        {
            return true;
        }
    }
}
