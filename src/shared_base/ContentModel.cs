/*
 * Wraps one content element of a block and keeps a link to its BlockModel, reading display
 * settings from the node's attributes with fixed defaults. BlockModel builds these from its child
 * nodes or from synthetic email image nodes. Its segmentControl counts the items for which both
 * getImage and isImageLeft hold.
 */
using System.Collections.Generic;
using System.Xml;

namespace shared_base
{

    public class ContentModel : PageItemModel
    {
        BlockModel parentBlockModel;

        public ContentModel(XmlNode node, BlockModel parentBlockModel)
            : base(node,parentBlockModel)
        {
            this.parentBlockModel = parentBlockModel;
        }

        /// <summary>
        /// When set, transparentBackground reports true whatever the node says.
        /// </summary>
        public bool CopyrightModel { get; set; }

        public BlockModel getParentBlockModel()
        {
            return parentBlockModel;
        }

        public bool hasSwitch()
        {
            // The geofencing toggle is the only kind of switch recognized here.
            return hasGeofencingContentToggle();
        }

        public bool hasGeofencingContentToggle()
        {
            // Only the presence of a value is checked, not its content.
            // getGeofencingContentToggleText supplies "Geo" when the attribute is absent.
            return node.getAttribute("geofencing_switch") != null;
        }

        public string getGeofencingContentToggleText()
        {
            return node.getAttribute("geofencing_switch", "Geo");
        }

        public string getHeader()
        {
            return node.getAttribute("header_line", string.Empty);
        }

        public string getSubHeader()
        {
            return node.getAttribute("subheader_line", string.Empty);
        }

        /// <summary>
        /// Alignment defaults to left. A value other than left, center or right matches none of the
        /// checks.
        /// </summary>
        public bool isCenterAlignment()
        {
            return node.getAttribute("align", "left").Equals("center");
        }

        public bool isRightAlignment()
        {
            return node.getAttribute("align", "left").Equals("right");
        }

        public bool isLeftAlignment()
        {
            return node.getAttribute("align", "left").Equals("left");
        }

        public bool isSubHeaderCenterAlignment()
        {
            return node.getAttribute("subheader_align", "left").Equals("center");
        }

        public bool isSubHeaderRightAlignment()
        {
            return node.getAttribute("subheader_align", "left").Equals("right");
        }

        public bool isSubHeaderLeftAlignment()
        {
            return node.getAttribute("subheader_align", "left").Equals("left");
        }


        public bool isHeaderCenterAlignment()
        {
            return node.getAttribute("header_align", "left").Equals("center");
        }

        public bool isHeaderRightAlignment()
        {
            return node.getAttribute("header_align", "left").Equals("right");
        }

        public bool isHeaderLeftAlignment()
        {
            return node.getAttribute("header_align", "left").Equals("left");
        }

        public string getImage()
        {
            return node.getNonEmptyAttribute("image");
        }

        public bool isImageLeft()
        {
            // Only the exact value "left" counts; a missing, empty or different position is not
            // left.
            string align = node.getNonEmptyAttribute("image_position");
            return align != null && align.Equals("left");
        }

        /// <summary>
        /// True only for items that have an image and whose action target names a GalleryViewModel.
        /// Items without an image never get the overlay.
        /// </summary>
        public bool imageNeedsGalleryOverlay()
        {
            if (this.getImage() != null)
            {
                string action = this.getActionTarget();
                PageModel target = AppModel.CurrentApp.lookupView(action);
                if (target != null && target is GalleryViewModel)
                {
                    return true;
                }
            }
            return false;
        }

        public bool transparentBackground()
        {
            return CopyrightModel || node.getAttribute("transparent_background", "0").Equals("1");
        }

        public  string getText()
        {
            return node.getText();
        }

        public bool hasMarkup2()
        {
            return node.hasNonEmptyAttribute("markup2");
        }

        /// <summary>
        /// Parses the markup2 attribute. Check hasMarkup2 first to know whether there is anything
        /// to parse.
        /// </summary>
        public List<Markup> getMarkup2()
        {
            return Markup.parse(node.getNonEmptyAttribute("markup2"));
        }

    }
}
