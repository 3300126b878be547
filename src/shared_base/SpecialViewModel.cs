/*
 * Page model for special views. It offers type tests, a cached find setting, a list of disabled
 * categories, and header settings such as text, image, alignment, fonts, colors and an action
 * target. The header action overlay is chosen by looking up the target view in AppModel.CurrentApp
 * and checking its model type. Alignment and most text getters return defaults instead of null,
 * while the font and detail-button getters return null when unset.
 */
using System;
using System.Linq;

namespace shared_base
{
    public class SpecialViewModel : PageModel, HeaderInfoModel
    {
        /// <summary>
        /// -1 until getFind first parses the find attribute; later calls return the parsed value.
        /// </summary>
        private int find = -1;

        public SpecialViewModel(XmlNode node)
            : base(node)
        {
        }

        /// <summary>
        /// Builds a ViewModel over a new view node made from this page's node.
        /// </summary>
        public ViewModel asViewModel()
        {
            return new ViewModel(new FakeXmlNode("view", "", null, this.getNode()));
        }

        public bool isNearme()
        {
            return this.node.getNonEmptyAttribute("type").Equals("nearme");
        }

        public bool isNews()
        {
            return this.node.getNonEmptyAttribute("type").Equals("news");
        }

        public bool isBookmarks()
        {
            return this.node.getNonEmptyAttribute("type").Equals("bookmarks");
        }

        /// <summary>
        /// Defaults to 0 when absent. findNonPosition compares the result with 3.
        /// </summary>
        public int getFind()
        {
            if (find >= 0)
            {
                return find;
            }

            find = Convert.ToInt32(this.node.getAttribute("find", "0"));
            return find;
        }

        public string getChannel()
        {
            return this.node.getAttribute("channel", "");
        }

        public bool findNonPosition()
        {
            return getFind() == 3;
        }

        /// <summary>
        /// Splits disable on commas and turns each entry without a colon into name:name, so "a,b:c"
        /// gives ["a:a", "b:c"]. Without the attribute an empty array is returned.
        /// </summary>
        public string[] getDisabledTopCategories()
        {
            if (node.hasNonEmptyAttribute("disable"))
            {
                String[] ret = this.node.getNonEmptyAttribute("disable").Split(new char[] {','});
                for (int i = 0; i < ret.Length; i++)
                {
                    if (!ret[i].Contains(":"))
                    {
                        ret[i] = ret[i] + ":" + ret[i];
                    }
                }
                return ret;
            }
            return new string[]{};
        }

        /// <summary>
        /// header_action_target defaults to an empty string, so this is true only for a non-empty
        /// target.
        /// </summary>
        public bool hasHeaderAction()
        {
            return getHeaderActionTarget().Length > 0;
        }

        public string getHeaderActionTarget()
        {
            return this.node.getAttribute("header_action_target", "");
        }

        /// <summary>
        /// Returns the gallery overlay when the target is a GalleryViewModel, the map overlay for a
        /// MapModel or for a SpecialListViewModel whose isMap is true, and an empty string
        /// otherwise. An unknown ID also gives an empty string, because lookupView returns null and
        /// both type tests fail. AppModel.CurrentApp must be set when a target exists.
        /// </summary>
        public string getHeaderActionOverlay()
        {
            if (!hasHeaderAction())
            {
                return "";
            }

            PageModel target = AppModel.CurrentApp.lookupView(getHeaderActionTarget());
            if (target is GalleryViewModel)
            {
                return AppModel.CurrentApp.getGalleryHeaderOverlay();
            }
            if (target is MapModel || target is SpecialListViewModel && ((SpecialListViewModel)target).isMap())
            {
                return AppModel.CurrentApp.getMapHeaderOverlay();
            }
            return "";
        }

        public string getHeaderImage()
        {
            return this.node.getAttribute("image", "");
        }

        public string getHeader()
        {
            return this.node.getAttribute("header_line", "");
        }

        public string getSubHeader()
        {
            return this.node.getAttribute("subheader_line", "");
        }

        public bool hasHeaderImage()
        {
            return this.node.hasNonEmptyAttribute("image");
        }

        public bool hasHeader()
        {
            return this.node.hasNonEmptyAttribute("header_line");
        }

        public bool hasSubHeader()
        {
            return this.node.hasNonEmptyAttribute("subheader_line");
        }

        public string getHeaderDetailActionTarget()
        {
            return this.node.getNonEmptyAttribute("header_detail_button_action_target");
        }

        public string getHeaderDetailImage()
        {
            return this.node.getNonEmptyAttribute("header_detail_button_icon");
        }

        /// <summary>
        /// Each alignment test compares with an exact lowercase value and treats a missing
        /// attribute as "left". With no attribute, only the left tests are true.
        /// </summary>
        public bool isSubHeaderCenterAlignment()
        {
            return this.node.getAttribute("subheader_align", "left").Equals("center");
        }

        public bool isSubHeaderRightAlignment()
        {
            return this.node.getAttribute("subheader_align", "left").Equals("right");
        }

        public bool isSubHeaderLeftAlignment()
        {
            return this.node.getAttribute("subheader_align", "left").Equals("left");
        }

        public bool isHeaderCenterAlignment()
        {
            return this.node.getAttribute("header_align", "left").Equals("center");
        }

        public bool isHeaderRightAlignment()
        {
            return this.node.getAttribute("header_align", "left").Equals("right");
        }

        public bool isHeaderLeftAlignment()
        {
            return this.node.getAttribute("header_align", "left").Equals("left");
        }

        public string getHeaderFont()
        {
            return this.node.getNonEmptyAttribute("custom_header_font");
        }

        public string getSubHeaderFont()
        {
            return this.node.getNonEmptyAttribute("custom_subheader_font");
        }

        /// <summary>
        /// Color getters parse without checking that the attribute is present. The matching has
        /// methods below tell callers whether it is set.
        /// </summary>
        public Android.Graphics.Color getHeaderBackgroundColor()
        {
            return this.node.getColor("header_background_color");
        }

        public Android.Graphics.Color getHeaderForegroundColor()
        {
            return this.node.getColor("header_line_foreground_color");
        }

        public Android.Graphics.Color getSubHeaderForegroundColor()
        {
            return this.node.getColor("subheader_line_foreground_color");
        }

        public bool hasHeaderBackgroundColor()
        {
            return this.node.hasNonEmptyAttribute("header_background_color");
        }

        public bool hasHeaderForegroundColor()
        {
            return this.node.hasNonEmptyAttribute("header_line_foreground_color");
        }

        public bool hasSubHeaderForegroundColor()
        {
            return this.node.hasNonEmptyAttribute("subheader_line_foreground_color");
        }
    }
}
