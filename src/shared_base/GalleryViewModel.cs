/*
 * Page model for an image gallery. The constructor collects the text of each direct "image" child
 * of the node, in document order, and the list is fixed after that.
 */
using System;
using System.Collections.Generic;

namespace shared_base
{
    public class GalleryViewModel : PageModel
    {
        private List<String> items;
        public GalleryViewModel(XmlNode node)
            : base(node)
        {
            items = new List<string>();
            foreach (XmlNode child in this.node)
            {
                if (child.getTagName().Equals("image"))
                {
                    items.Add(child.getText());
                }
            }
        }

        public int RecentViewedImageIndex
        {
            get;
            set;
        }

        public List<String> getImages()
        {
            return this.items;
        }

        public bool isEmptyGallery()
        {
            return this.items.Count == 0;
        }

        /// <summary>
        /// True unless fade_dots is set to a value other than "1".
        /// </summary>
        public bool hideDots()
        {
            return this.node.getAttribute("fade_dots", "1").Equals("1");
        }
    }
}
