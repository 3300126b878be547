/*
 * Holds one block section of a page, read from its XML node. Header texts, alignment, fonts and
 * colors come straight from attributes, while getContents turns the child content elements into
 * ContentModel items. That list is built once and cached, unless the block has an email_id; then
 * it is rebuilt on every call, passed to EmailInfos.collectAndApply, and extended with one item
 * per image of that email. An optional ContentTemplateProcessor expands template content nodes
 * into several items during that build, so on a cached block it has to be set before the first
 * getContents call. The inline gallery and the header action overlay find other views by ID
 * through AppModel.CurrentApp.lookupView.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Android.Graphics;
using Android.Text;
using Android.Views.InputMethods;
using dradavex.android;

namespace shared_base
{
    /// <summary>
    /// model for sections in PageViews consisting of
    /// ContentItems.
    /// </summary>
    public class BlockModel : PageItemModel, HeaderInfoModel
    {
        ViewModel parentViewModel;
        /// <summary>
        /// Cache of getContents. It stays null until the first call and is reused afterward while
        /// cacheContent is true.
        /// </summary>
        List<ContentModel> items;
        /// <summary>
        /// Cleared in the constructor for blocks with an email_id, which makes getContents rebuild
        /// items each time.
        /// </summary>
        bool cacheContent = true;

        public BlockModel(XmlNode node, ViewModel parentViewModel)
            : base(node,parentViewModel)
        {
            this.parentViewModel = parentViewModel;

            if (hasEmailID())
            {
                // disable caching since we might change the contents after creation
                cacheContent = false;
            }
        }

        /// <summary>
        /// Read only while getContents builds the list. With caching on, assigning a processor
        /// after the first build does not change the cached items.
        /// </summary>
        public ContentTemplateProcessor ContentTemplateProcessor { get; set; }

        /// <summary>
        /// Returns the inline gallery height in pixels. It is the first image's aspect ratio scaled
        /// to the screen width, or the inline_gallery_height attribute when there is no usable
        /// image.
        /// </summary>
        public int getInlineGalleryHeight()
        {
            var gallery = getInlineGallery();
             
            if (gallery != null)
            {
                var images = gallery.getImages();
                if (images != null && images.Count > 0)
                {
                    var info = ImageUtils.getImage(images [0]);
                    if (info != null)
                    {
                        // The bitmap is needed only for its dimensions and is disposed at the end
                        // of the using block.
                        using (var firstImage = info.asBitmap(-1, Bitmap.Config.Rgb565))
                        {
                            // A zero width is skipped to avoid a division by zero, and the
                            // attribute fallback is used instead.
                            if (firstImage != null && firstImage.Width > 0)
                            {
                                // Example: an 800 x 600 image gives 0.75, and on a display 1080
                                // pixels wide the result is 810.
                                var relativeHeight = firstImage.Height / (float)firstImage.Width;
                                return (int)(MainActivity.CURRENT.Resources.DisplayMetrics.WidthPixels * relativeHeight);
                            }
                        }
                    }
                }
            }

            // Defaults to 120 when the attribute is absent. A non-numeric value makes
            // Convert.ToInt32 throw.
            return System.Convert.ToInt32(node.getAttribute("inline_gallery_height", "120"));
        }

        public bool inlineGalleryAutoScroll()
        {
            // Only the exact value "1" turns auto scrolling on.
            return node.getAttribute("inline_gallery_auto_scroll", "0").Equals("1");
        }

        public bool hasInlineGallery()
        {
            // gallery must exist 
            return getInlineGallery() != null;
        }

        /// <summary>
        /// Returns the view named by inline_gallery only if it is a GalleryViewModel. A missing
        /// attribute, an unknown view or another view type gives null.
        /// </summary>
        public GalleryViewModel getInlineGallery()
        {
            string gallery_target = node.getNonEmptyAttribute("inline_gallery");
            if (gallery_target != null)
            {
                var targetview = AppModel.CurrentApp.lookupView(gallery_target);
                if (targetview != null && targetview is GalleryViewModel)
                {
                    return (GalleryViewModel)targetview;
                }
            }
            return null;
        }

        /// <summary>
        /// A segment control needs the segment_control flag set to "1" and at least two content
        /// items that have both an image and image_position left. For example, one such item out of
        /// five yields false.
        /// </summary>
        public bool segmentControl()
        {
            bool cfg = node.getAttribute("segment_control", "0").Equals("1");
            if (!cfg)
            {
                return false;
            }

            int imageLeftCount = 0;

            // Calling this may rebuild the content list, including any email additions, when
            // caching is off.
            foreach (ContentModel content in getContents())
            {
                if (content.getImage() != null && content.isImageLeft())
                {
                    imageLeftCount++;
                }
            }

            return imageLeftCount >= 2;
        }

        public List<ContentModel> getContents()
        {
            // With an email_id the cache is bypassed and the list below is rebuilt from scratch,
            // so callers get a new list instance each time.
            if (items != null && cacheContent)
            {
                return items;
            }

            items = new List<ContentModel>();
            // every inner xml node except header is a content model.

            foreach (XmlNode child in node)
            {
                // Only elements tagged content become items; other children are skipped.
                if (child.getTagName().Equals("content"))
                {
                    var orgContentModel = new ContentModel(child, this);
                    // Disabled content is dropped before the template check, so a disabled
                    // template expands to nothing.
                    if (orgContentModel.isEnabled())
                    {
                        if (ContentTemplateProcessor != null && ContentTemplateProcessor.isTemplate(child))
                        {
                            // The original model is discarded. Each expanded node becomes its own
                            // ContentModel, appended in the order replace returns them.
                            var expandedNodes = ContentTemplateProcessor.replace(child);

                            foreach (XmlNode node in expandedNodes)
                            {
                                var contentModel = new ContentModel(node, this);
                                items.Add(contentModel);
                            }
                        }
                        else
                        {
                            items.Add(orgContentModel);
                        }
                    }
                }
            }

            // check if there are planned additions via e-mail 
            if (this.hasEmailID())
            {
                // The current list is handed over together with the app ID. The returned info
                // supplies the email ID and image IDs used below.
                var info = EmailInfos.collectAndApply(AppModel.CurrentApp.getID(), this, items);

                // Position of the image among this email's images, counted from 0. The removal
                // target uses this position, while the image itself is addressed by its ID.
                int imageIndex = 0;
                foreach (string imageID in info.ImageIDs)
                {
                    // change information block display. Add content model for images.
                    var contentModel = new ContentModel(new FakeXmlNode("content", string.Empty, new string[]{
                        "image_left", "false",
                        "image", "imagemail://" + info.EmailID + ":" + imageID,
                        "action_target", "imageremove://" + info.EmailID + ":" + (imageIndex++)
                    }, null), this);

                    items.Add(contentModel);
                }
            }

            return items;
        }

        public bool hasEmailID()
        {
            return node.hasNonEmptyAttribute("email_id");
        }

        public string getEmailID()
        {
            return node.getAttribute("email_id");
        }



        public ViewModel getParentViewModel()
        {
            return parentViewModel;
        }

        public bool hasHeaderAction()
        {
            // An empty or missing header_action_target means there is no header action.
            return getHeaderActionTarget().Length > 0;
        }

        public string getHeaderActionTarget()
        {
            return node.getAttribute("header_action_target", string.Empty);
        }

        /// <summary>
        /// Picks a header overlay from the type of the view the header action targets. Gallery
        /// views get the gallery overlay, and map views or special lists in map mode get the map
        /// overlay. Any other target, or no action at all, gives an empty string.
        /// </summary>
        public string getHeaderActionOverlay()
        {
            if (!hasHeaderAction())
                return string.Empty;

            PageModel target = AppModel.CurrentApp.lookupView(getHeaderActionTarget());

            // since we do not know from the target alone what type we want exactly 
            // we check for the desired prototype here 
            if (target is GalleryViewModel)
            {
                return AppModel.CurrentApp.getGalleryHeaderOverlay();
            }

            return (target is MapModel || (target is SpecialListViewModel && ((SpecialListViewModel)target).isMap())) ? AppModel.CurrentApp.getMapHeaderOverlay() : string.Empty;
        }

        public string getHeaderImage()
        {
            return node.getAttribute("image", string.Empty);
        }

        public string getHeader()
        {
            return node.getAttribute("header_line", string.Empty);
        }

        public string getSubHeader()
        {
            return node.getAttribute("subheader_line", string.Empty);
        }

        public bool hasHeaderImage()
        {
            return node.hasNonEmptyAttribute("image");
        }

        public bool hasHeader()
        {
            return node.hasNonEmptyAttribute("header_line");
        }

        public bool hasSubHeader()
        {
            return node.hasNonEmptyAttribute("subheader_line");
        }

        public string getHeaderDetailActionTarget()
        {
            return node.getNonEmptyAttribute("header_detail_button_action_target");
        }

        public string getHeaderDetailImage()
        {
            return node.getNonEmptyAttribute("header_detail_button_icon");
        }


        public bool isSubHeaderCenterAlignment()
        {
            // Alignment attributes default to left, so an absent value counts as left. A value
            // other than left, center or right matches none of the three checks.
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

        public string getHeaderFont()
        {
            return node.getNonEmptyAttribute("custom_header_font");
        }

        public string getSubHeaderFont()
        {
            return node.getNonEmptyAttribute("custom_subheader_font");
        }

        /// <summary>
        /// Pair each color getter with its matching has... check to know whether the attribute
        /// actually holds a value.
        /// </summary>
        public Android.Graphics.Color getHeaderBackgroundColor()
        {
            return node.getColor("header_background_color");
        }

        public Android.Graphics.Color getHeaderForegroundColor()
        {
            return node.getColor("header_line_foreground_color");
        }

        public Android.Graphics.Color getSubHeaderForegroundColor()
        {
            return node.getColor("subheader_line_foreground_color");
        }

        public bool hasHeaderBackgroundColor()
        {
            return node.hasNonEmptyAttribute("header_background_color");
        }

        public bool hasHeaderForegroundColor()
        {
            return node.hasNonEmptyAttribute("header_line_foreground_color");
        }

        public bool hasSubHeaderForegroundColor()
        {
            return node.hasNonEmptyAttribute("subheader_line_foreground_color");
        }


    }
}
