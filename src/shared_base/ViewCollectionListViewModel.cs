/*
 * List model whose items come from a supplied collection of ViewModels instead of child nodes.
 * Each view's node becomes a SpecialListItemModel, skipping disabled items and those the
 * ItemFilter rejects.
 */
using System.Collections.Generic;

using Android.Graphics;

namespace shared_base
{
    public class ViewCollectionListViewModel : DynamicListViewModel
    {
        private List<ViewModel> viewModels;

        public ViewCollectionListViewModel(XmlNode node, List<ViewModel> viewModels)
            : base(node)
        {
            this.viewModels = viewModels;
        }

        /// <summary>
        /// Swaps in a new collection, resets the base list and calls getListItems, so the list is
        /// rebuilt from the new views right away.
        /// </summary>
        protected void reset(List<ViewModel> viewModels)
        {
            this.viewModels = viewModels;
            base.reset(true);
            getListItems();
        }

        protected override List<ListItemModel> loadRawList()
        {
            List<ListItemModel> models = new List<ListItemModel>();
            foreach (var item in viewModels)
            {
                SpecialListItemModel spm = new SpecialListItemModel(item.getNode(), this);
                if (!spm.isEnabled())
                {
                    continue;
                }

                if (ItemFilter != null && !ItemFilter.include(spm))
                {
                    continue;
                }

                models.Add(spm);
            }
            return models;
        }
    }
}
