/*
 * Provides the view-side pieces that the tab stacks use: toolbar items that map a kind to an icon,
 * a holder for search state, a per-page controller that creates its view on demand, the base page
 * view, and a header view built from a header model. GuiViewController.getGuiView asks
 * GUI.viewForModel for a view and caches it until hidden() frees it; the next call then builds a
 * new one. GuiView's dip sizes are converted to device units once, on first use of the class.
 * ApHeaderView stacks optional top spacing, then either an inline gallery or a header image with
 * an optional overlay, then a row holding the header, subheader and detail image.
 */
using Android.OS;
using Android.Text;
using Android.Widget;
using Android.Graphics;
using Android.Views;
using Android.Util;
using System;
using shared_base;
using Android.Content;

namespace dradavex.android
{
    public class ToolbarItem
    {
        /// <summary>
        /// Picks the icon resource for the kind. A kind not handled by the switch leaves DrawableID
        /// at 0.
        /// </summary>
        public ToolbarItem(ToolbarItemKind kind, Action action)
        {
            Kind = kind;
            Action = action;
            switch (kind) {
            case ToolbarItemKind.REFRESH:
                DrawableID = Resource.Drawable.ic_action_refresh;
                break;
            case ToolbarItemKind.SEARCH:
                DrawableID = Resource.Drawable.ic_action_search;
                break;
            case ToolbarItemKind.SORT:
                DrawableID = Resource.Drawable.ic_fa_sort;
                break;
            case ToolbarItemKind.MAP:
                DrawableID = Resource.Drawable.ic_action_map;
                break;
            case ToolbarItemKind.DEVAPP:
                DrawableID = Resource.Drawable.ic_action_settings;
                break;
            case ToolbarItemKind.FORWARD:
                DrawableID = Resource.Drawable.ic_action_forward;
                break;
            case ToolbarItemKind.BACK:
                DrawableID = Resource.Drawable.ic_action_back;
                break;
            case ToolbarItemKind.WEB:
                DrawableID = Resource.Drawable.ic_action_web_site;
                break;
            case ToolbarItemKind.EMAIL:
                DrawableID = Resource.Drawable.ic_action_email;
                break;
            }
        }

        public ToolbarItemKind Kind { get; private set; }
        public Action Action { get; private set; }
        public int DrawableID { get; private set; }
    }

    /// <summary>
    /// Holds the search view, its callbacks and the last query state for one page, so that all of
    /// it can be released together.
    /// </summary>
    public class SearchViewWrapper
    {
        public SearchViewWrapper() {
        }

        public CustomSearchview SearchView { get ; set; }
        public Action<string, bool> SearchAction { get ; set; }

        public string LastSearch { get ; set; }
        public int LastSearchResultCount { get ; set; }
        public ListViewModel ListViewModel { get ; set; }

        public Action<bool> ExpandCloseAction { get ; set; }

        /// <summary>
        /// Detaches the query listener and list view from the search view before dropping it, and
        /// clears every callback and reference. LastSearchResultCount keeps its value.
        /// </summary>
        public void free() {
            if (SearchView != null) {
                SearchView.SetOnQueryTextListener(null);
                SearchView.ListView = null;
                SearchView = null;
            }
            SearchAction = null;
            LastSearch = null;
            ListViewModel = null;
            ExpandCloseAction = null;
        }
    }

    /// <summary>
    /// Pairs one page model with its view for one stack entry. The model is fixed, while the view
    /// can be dropped and rebuilt.
    /// </summary>
    public class GuiViewController
    {
        GuiView view;

        public GuiViewController(PageModel model) {
            Model = model;
        }

        public int ScrollPosition { get ; set; }
        public PageModel Model { get; private set; }

        /// <summary>
        /// Frees and forgets the cached view. Returns true only when a view existed, so a second
        /// call returns false. The model is kept, so getGuiView can rebuild the view later.
        /// </summary>
        public bool hidden() {
            bool ret = view != null;
            if (ret) {
                view.free ();
            }
            view = null;
            return ret;
        }

        /// <summary>
        /// If viewForModel returns null, as it does for models that open their own activity,
        /// nothing is cached and a later call asks viewForModel again.
        /// </summary>
        public GuiView getGuiView(GUI gui) {
            if (view == null) {
                view = gui.viewForModel (Model);
                if (view != null) {
                    // Back-link so that the view can reach the controller that owns it.
                    view.ViewController = this;
                }
            }
            return view;
        }
    }

    /// <summary>
    /// Base page view: a frame that hosts a single content view and carries the page's model,
    /// toolbar items and search state.
    /// </summary>
    public class GuiView : FrameLayout {

        public static readonly int HoloLightBlue = -13388315;
        /// <summary>
        /// Converted to device units once, when the class is initialised, for the display in use at
        /// that time.
        /// </summary>
        public static readonly int OneDip = ImageUtils.deviceUnits(1);
        public static readonly int ThreeDip = ImageUtils.deviceUnits(3);
        public static readonly int SixDip = ImageUtils.deviceUnits(6);
        public static readonly int TenDip = ImageUtils.deviceUnits(10);
        public static readonly int SixtyDip = ImageUtils.deviceUnits(60);

        public static readonly int FortyFourDip = ImageUtils.deviceUnits(44);

        /// <summary>
        /// Both text margins default to SixDip. The non-default pair is mutable, and header views
        /// built afterwards pick TEXT_MARGIN or WIDE_TEXT_MARGIN depending on whether the device is
        /// a tablet.
        /// </summary>
        public static int TEXT_MARGIN_DEFAULT = SixDip;
        public static int WIDE_TEXT_MARGIN_DEFAULT = TEXT_MARGIN_DEFAULT;

        public static int TEXT_MARGIN = TEXT_MARGIN_DEFAULT;
        public static int WIDE_TEXT_MARGIN = WIDE_TEXT_MARGIN_DEFAULT;

        /// <summary>
        /// Every page view is created in MainActivity.CURRENT's context and starts with an empty
        /// toolbar list.
        /// </summary>
        public GuiView(PageModel model): base(MainActivity.CURRENT) {
            Model = model;
            ToolbarItems = new System.Collections.Generic.List<ToolbarItem>();
        }

        public PageModel Model { get; protected set; }
        public SearchViewWrapper SearchViewWrapper { get; set; }
        public System.Collections.Generic.List<ToolbarItem> ToolbarItems { get; private set; }
        public virtual GuiViewController ViewController { get; set; }

        public virtual void setContent(View contentView) {
            // Replaces any earlier content, so the frame only ever holds one child, sized to fill
            // its parent.
            RemoveAllViews ();
            using (var layoutParams = new LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)) {
                LayoutParameters = layoutParams;
            }

            // The model's background colour is applied to the content unless the model is a grid
            // list. Example: a plain list or an ordinary page gets the colour, while a
            // ListViewModel whose isGrid() is true does not.
            if (Model.hasBgColor ()) {
                bool is_list = Model is ListViewModel;
                bool is_grid = is_list && ((ListViewModel)Model).isGrid ();
                if (!is_grid) {
                    contentView.SetBackgroundColor (Model.getBgColor ());
                }
            }

            AddView (contentView);
        }

        /// <summary>
        /// Does nothing here; it is virtual so that subclasses can supply their own focus handling.
        /// </summary>
        public virtual void doRequestProperFocus() {
        }

        /// <summary>
        /// Called through GuiViewController.hidden when a page leaves the top of its stack.
        /// Subclasses override it to release more resources.
        /// </summary>
        public virtual void free() {
            if (SearchViewWrapper != null) {
                SearchViewWrapper.free ();
                SearchViewWrapper = null;
            }
        }
    }

    /// <summary>
    /// Vertical header block built entirely in the constructor from the model's header settings.
    /// </summary>
    public class ApHeaderView : LinearLayout {
        HeaderInfoModel model;
        public ApHeaderView(HeaderInfoModel model, int topPadding = 0) : base(MainActivity.CURRENT) {
            this.model = model;

            Orientation = Orientation.Vertical;

            // A positive topPadding inserts an empty, non-focusable, non-clickable spacer of that
            // height above everything else.
            if (topPadding > 0) {
                using (var v = new View (MainActivity.CURRENT)) {
                    v.Focusable = false; v.Clickable = false;
                    using (var coverParams = new RelativeLayout.LayoutParams (ViewGroup.LayoutParams.MatchParent, topPadding)) {
                        AddView (v, coverParams);
                    }
                }
            }
            // An inline gallery takes precedence, so the header image is ignored whenever the
            // block model has a gallery.
            if (model is shared_base.BlockModel && ((shared_base.BlockModel)model).hasInlineGallery()) {
                var gallery = ((shared_base.BlockModel)model).getInlineGallery();
                int height = ((shared_base.BlockModel)model).getInlineGalleryHeight();

                // The page indicator is created only to measure it, at exactly screen width with
                // unspecified height, and is then disposed without being added. Example: gallery
                // height 200 plus a measured indicator of 24 gives a row 224 high.
                GalleryPageIndicator indicator = new GalleryPageIndicator();
                using (var galleryIndicator = indicator.create(((shared_base.BlockModel)model).getInlineGallery(), 1, MainActivity.CURRENT, 0)) {
                    int ws = MeasureSpec.MakeMeasureSpec (MainActivity.CURRENT.Resources.DisplayMetrics.WidthPixels, MeasureSpecMode.Exactly);
                    int hs = MeasureSpec.MakeMeasureSpec (0, MeasureSpecMode.Unspecified);
                    galleryIndicator.Measure (ws, hs);
                    height += galleryIndicator.MeasuredHeight;
                }

                var galleryLayout = new GalleryLayout();
                using (var galleryView = galleryLayout.create(gallery, MainActivity.CURRENT, true, (shared_base.BlockModel)model)) {
                    using (var p = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, height)) {
                        AddView (galleryView, p);
                    }
                }
            } else if (model.hasHeaderImage ()) {
                ImageInfo image = ImageUtils.getImage (model.getHeaderImage ());
                // The header image is decoded at screen width in RGB565.
                using (var bitmap = image.asBitmap (MainActivity.CURRENT.Resources.DisplayMetrics.WidthPixels, Bitmap.Config.Rgb565)) {
                    using (var imageView = new ImageView (MainActivity.CURRENT)) {
                        const int id = 34534558;
                        imageView.Id = id;
                        imageView.SetScaleType (ImageView.ScaleType.FitCenter);
                        imageView.SetImageBitmap (bitmap);
                        if (model.hasHeaderAction ())
                            imageView.Click += (object sender, EventArgs e) => {
                                // The action is checked again when the click happens, not only
                                // when the handler is attached.
                                if(model.hasHeaderAction())
                                    ViewAction.fire(model.getHeaderActionTarget(), true);
                            };

                        // A relative layout wraps the image so that the overlay can be aligned to
                        // the image's bottom and the right edge.
                        using (var imageViewLeft = new RelativeLayout (MainActivity.CURRENT)) {
                            using (var layout = new RelativeLayout.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)) {
                                layout.AddRule (LayoutRules.AlignParentRight);
                                layout.AddRule (LayoutRules.AlignParentLeft);
                                layout.AddRule (LayoutRules.AlignParentTop);
                                imageViewLeft.AddView (imageView, layout);
                            }
                            if (model.hasHeaderAction ()) {
                                string overlayImage = model.getHeaderActionOverlay ();
                                // An empty overlay name skips the overlay entirely.
                                if (overlayImage.Length > 0) {
                                    image = ImageUtils.getImage (overlayImage);
                                    using (var overlayBitmap = image.asBitmap (-1)) {
                                        // 3dip padding seems to work quite well for our use-case
                                        using (var overlayImageView = new ImageView (MainActivity.CURRENT)) {
                                            // pad is half the difference between screen width and
                                            // bitmap width. Example: 1080 and 900 give 90, which
                                            // is added to the overlay's right padding on top of
                                            // ThreeDip.
                                            int pad = (MainActivity.CURRENT.Resources.DisplayMetrics.WidthPixels - bitmap.Width) / 2;
                                            overlayImageView.SetPadding (GuiView.ThreeDip, GuiView.ThreeDip, GuiView.ThreeDip + pad, GuiView.ThreeDip);
                                            overlayImageView.SetImageBitmap (overlayBitmap);
                                            if (model.hasHeaderAction ())
                                                overlayImageView.Click += (object sender, EventArgs e) => {
                                                    if(model.hasHeaderAction())
                                                        ViewAction.fire(model.getHeaderActionTarget(), true);
                                                };

                                            using (var overlayLayout = new RelativeLayout.LayoutParams (ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)) {
                                                overlayLayout.AddRule (LayoutRules.AlignParentRight);
                                                // Alignment to the image's bottom works through the
                                                // fixed id set on imageView above.
                                                overlayLayout.AddRule (LayoutRules.AlignBottom, imageView.Id);
                                                imageViewLeft.AddView (overlayImageView, overlayLayout);
                                            }
                                        }
                                    }
                                }
                            }
                            using (var layout = new LinearLayout.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)) {
                                AddView (imageViewLeft, layout);
                            }
                        }
                    }
                }
            }
            // The final row is a relative layout: the detail image sits on the right, with the
            // header and subheader to its left.
            using (var p = new RelativeLayout (MainActivity.CURRENT)) {
                // The detail image, header and subheader take consecutive ids (base, base+1,
                // base+2), which the layout rules inside this row refer to.
                int detailImageViewId = 3453245;
                bool haveDetailImage = false;
                using (var detailImageView = new ImageView (MainActivity.CURRENT)) {
                    detailImageView.Id = detailImageViewId;
                    // With a detail image, the view is at least 44 dip in each direction. Without
                    // one it is hidden (Gone) but still added.
                    if (model.getHeaderDetailImage () != null) {
                        haveDetailImage = true;
                        detailImageView.SetScaleType (ImageView.ScaleType.FitCenter);
                        detailImageView.SetMinimumWidth (ImageUtils.deviceUnits (44));
                        detailImageView.SetMinimumHeight (ImageUtils.deviceUnits (44));
                        ImageInfo image = ImageUtils.getImage (model.getHeaderDetailImage ());
                        using (var bitmap = image.asBitmap (MainActivity.CURRENT.Resources.DisplayMetrics.WidthPixels, Bitmap.Config.Argb8888)) {
                            detailImageView.SetImageBitmap (bitmap);
                        }
                    } else {
                        detailImageView.Visibility = ViewStates.Gone;
                    }
                    // The click handler depends only on the action target being set, not on
                    // whether a detail image is shown.
                    if (model.getHeaderDetailActionTarget () != null) {
                        detailImageView.Clickable = true;
                        detailImageView.Click += delegate {
                            ViewAction.fire (model.getHeaderDetailActionTarget (), true);
                        };
                    }

                    using (var detailImageViewLayout = new RelativeLayout.LayoutParams (ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)) {
                        detailImageViewLayout.AddRule (LayoutRules.AlignParentRight);
                        detailImageViewLayout.AddRule (LayoutRules.CenterVertical);
                        p.AddView (detailImageView, detailImageViewLayout);
                    }
                }

                int headerViewId = detailImageViewId + 1;
                bool hasHeader = false;
                using (var headerView = new TextView (MainActivity.CURRENT)) {
                    headerView.Id = headerViewId;
                    if (model.hasHeader ()) {
                        hasHeader = true;
                        headerView.Text = model.getHeader ();
                        headerView.SetTextSize (ComplexUnitType.Sp, FontUtils.getFontSizeHeader ());
                        headerView.Typeface = FontUtils.headerFont ();
                        if (model.hasHeaderBackgroundColor ()) {
                            headerView.SetBackgroundColor (model.getHeaderBackgroundColor ());
                        }
                        if (model.hasHeaderForegroundColor ()) {
                            headerView.SetTextColor (model.getHeaderForegroundColor ());
                        }

                        // The same horizontal margin is used on both sides, and the wider one on
                        // tablets.
                        int margin = ImageUtils.isTablet (Context) ? GuiView.WIDE_TEXT_MARGIN : GuiView.TEXT_MARGIN;
                        headerView.SetPadding (margin, 0, margin, 0);
                        if (model.isHeaderCenterAlignment ()) {
                            headerView.Gravity = GravityFlags.Center;
                        } else if (model.isHeaderRightAlignment ()) {
                            headerView.Gravity = GravityFlags.Right;
                        }
                    } else {
                        headerView.Visibility = ViewStates.Gone;
                    }

                    using (var headerViewLayout = new RelativeLayout.LayoutParams (ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)) {
                        headerViewLayout.AddRule (LayoutRules.AlignParentLeft);
                        headerViewLayout.AddRule (LayoutRules.AlignParentTop);
                        // The header stretches up to the detail image's left edge when there is
                        // one, otherwise to the right edge of the row.
                        if (haveDetailImage) {
                            headerViewLayout.AddRule (LayoutRules.LeftOf, detailImageViewId);
                        } else {
                            headerViewLayout.AddRule (LayoutRules.AlignParentRight);
                        }
                        p.AddView (headerView, headerViewLayout);
                    }
                }
                int subheaderViewId = headerViewId + 1;
                using (var subheaderView = new TextView (MainActivity.CURRENT)) {
                    subheaderView.Id = subheaderViewId;
                    if (model.hasSubHeader ()) {
                        subheaderView.Text = model.getSubHeader ();
                        subheaderView.SetTextSize (ComplexUnitType.Sp, FontUtils.getFontSizeSubheader ());
                        subheaderView.Typeface = FontUtils.subheaderFont ();
                        if (model.hasHeaderBackgroundColor ()) {
                            subheaderView.SetBackgroundColor (model.getHeaderBackgroundColor ());
                        }
                        if (model.hasSubHeaderForegroundColor ()) {
                            subheaderView.SetTextColor (model.getSubHeaderForegroundColor ());
                        }

                        int margin = ImageUtils.isTablet (Context) ? GuiView.WIDE_TEXT_MARGIN : GuiView.TEXT_MARGIN;
                        subheaderView.SetPadding (margin, 0, margin, 0);
                        if (model.isSubHeaderCenterAlignment ()) {
                            subheaderView.Gravity = GravityFlags.Center;
                        } else if (model.isSubHeaderRightAlignment ()) {
                            subheaderView.Gravity = GravityFlags.Right;
                        }
                    } else {
                        subheaderView.Visibility = ViewStates.Gone;
                    }

                    using (var subheaderViewLayout = new RelativeLayout.LayoutParams (ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)) {
                        subheaderViewLayout.AddRule (LayoutRules.AlignParentLeft);
                        if (haveDetailImage) {
                            subheaderViewLayout.AddRule (LayoutRules.LeftOf, detailImageViewId);
                        } else {
                            subheaderViewLayout.AddRule (LayoutRules.AlignParentRight);
                        }
                        // The subheader sits below the header when one is shown, otherwise at the
                        // top of the row.
                        if (hasHeader) {
                            subheaderViewLayout.AddRule (LayoutRules.Below, headerViewId);
                        } else {
                            subheaderViewLayout.AddRule (LayoutRules.AlignParentTop);
                        }

                        p.AddView (subheaderView, subheaderViewLayout);
                    }
                }

                // The text row is added last, so it always comes after the spacer and the gallery
                // or image.
                using (var headerLayout = new LinearLayout.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)) {
                    AddView (p, headerLayout);
                }
            }
        }
    }
}
