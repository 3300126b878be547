/*
 * Builds a scrolling grid of tappable tiles from a list view model. loadContent assembles a
 * RelativeLayout that holds an optional screen-sized background image and an ApScrollView around a
 * GridLayout. When the model is a grid and a TGrid and has a header, subheader or header image, an
 * ApHeaderView is stacked above the grid. The column count comes from the model and depends on
 * screen width. In TGrid mode each item gives its own cell position and span and its image loads
 * in the background; otherwise items flow row by row and images load at once. loadContent sets
 * apScrollView and headerView, and free later disposes them.
 */
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Android.OS;
using System.Collections.Generic;
using shared_base;
using Android.Graphics;
using Android.Content.Res;

namespace dradavex.android
{
    public class ApGridView : GuiView
    {
        private ListViewModel model;
        /// <summary>
        /// Created inside loadContent. free disposes it without a null check, so free relies on
        /// loadContent having run.
        /// </summary>
        private ApScrollView apScrollView;
        private View wrapperView;
        /// <summary>
        /// Set only in the TGrid header branch of loadContent, which is why free checks it for
        /// null.
        /// </summary>
        private ApHeaderView headerView;

        public ApGridView(ListViewModel model)
            : base(model)
        {
            // The model must be assigned before loadContent, which reads it throughout.
            this.model = model;
            this.wrapperView = this.loadContent();
            this.setContent(this.wrapperView);
        }

        /// <summary>
        /// Runs the base cleanup first, then disposes the wrapper, the scroll view and any header,
        /// nulling each field after disposal.
        /// </summary>
        public override void free()
        {
            base.free();
            this.wrapperView.Dispose();
            this.wrapperView = null;
            this.apScrollView.Dispose();
            this.apScrollView = null;
            if (this.headerView != null)
            {
                this.headerView.Dispose();
                this.headerView = null;
            }
        }

        public virtual View loadContent()
        {
            RelativeLayout res = new RelativeLayout(MainActivity.CURRENT);
            // The using only releases the managed wrapper of the GridLayout at the end of the
            // block. By then the grid has been added to the scroll view or the header wrapper and
            // stays there.
            using (GridLayout grid = new GridLayout(MainActivity.CURRENT))
            {
                grid.Orientation = GridOrientation.Vertical;
                grid.UseDefaultMargins = false;
                this.apScrollView = new ApScrollView(MainActivity.CURRENT);
                apScrollView.ViewController = ViewController;
                apScrollView.Focusable = false;
                apScrollView.Clickable = false;
                apScrollView.FillViewport = true;
                // Always shows the over-scroll effect, even when the tiles fit on screen.
                apScrollView.OverScrollMode = OverScrollMode.Always;
                // The header appears only for a TGrid that has some header content. Header and
                // grid are then stacked in one vertical LinearLayout, so the scroll view gets a
                // single child that holds both.
                if (model.isGrid() && model.isTGrid() && (model.hasSubHeader() || model.hasHeader() || model.hasHeaderImage()))
                {
                    this.headerView = new ApHeaderView(model, 0);
                    using (LinearLayout wrapper = new LinearLayout(MainActivity.CURRENT))
                    {
                        wrapper.SetBackgroundColor(Android.Graphics.Color.Transparent);
                        wrapper.Orientation = Orientation.Vertical;
                        using (LinearLayout.LayoutParams headerParams = new LinearLayout.LayoutParams(
                            ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent))
                        {
                            wrapper.AddView(this.headerView, headerParams);
                        }
                        using (LinearLayout.LayoutParams gridParams = new LinearLayout.LayoutParams(
                            ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent))
                        {
                            wrapper.AddView(grid, gridParams);
                        }
                        using (FrameLayout.LayoutParams wrapperLayoutParams = new FrameLayout.LayoutParams(
                            ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent))
                        {
                            this.apScrollView.AddView(wrapper, wrapperLayoutParams);
                        }
                    }
                }
                else
                {
                    // Without a header, the grid is the scroll view's direct child.
                    using (FrameLayout.LayoutParams scrollViewParams = new FrameLayout.LayoutParams(
                        ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent))
                    {
                        this.apScrollView.AddView(grid, scrollViewParams);
                    }
                }
                // Screen size in pixels sets the column width, the background bitmap size and the
                // column-count key below.
                int screenWidth = MainActivity.CURRENT.Resources.DisplayMetrics.WidthPixels;
                int screenHeight = MainActivity.CURRENT.Resources.DisplayMetrics.HeightPixels;
                // The colour fills the root. The optional image is added before the scroll view,
                // so the RelativeLayout draws it underneath the tiles.
                res.Background = new ColorDrawable(this.model.getBgColor());
                // BgImage ------------------
                if (model.hasGridImage())
                {
                    // If the image or its bitmap can't be produced, the root keeps only the plain
                    // background colour.
                    ImageInfo bgImageInfo = ImageUtils.getImage(model.getGridImage());
                    if (bgImageInfo != null)
                    {
                        // Decoded at screen width in Rgb565, which stores two bytes per pixel and
                        // has no alpha.
                        using (Bitmap bgImageBitmap = bgImageInfo.asBitmap(screenWidth, Bitmap.Config.Rgb565))
                        {
                            if (bgImageBitmap != null)
                            {
                                using (ImageView bgImageView = new ImageView(MainActivity.CURRENT))
                                {
                                    bgImageView.SetImageBitmap(bgImageBitmap);
                                    bgImageView.SetPadding(0, 0, 0, 0);
                                    // FitXy stretches the image to the whole frame and ignores its
                                    // aspect ratio.
                                    bgImageView.SetScaleType(ImageView.ScaleType.FitXy);
                                    using (RelativeLayout.LayoutParams rl = new RelativeLayout.LayoutParams(
                                        ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent))
                                    {
                                        rl.AddRule(LayoutRules.AlignParentBottom);
                                        rl.AddRule(LayoutRules.AlignParentLeft);

                                        using (FrameLayout frameLayout = new FrameLayout(MainActivity.CURRENT))
                                        {
                                            frameLayout.SetPadding(0, 0, 0, 0);
                                            // The frame is exactly screenWidth x screenHeight,
                                            // pinned bottom-left. It sits outside the scroll view,
                                            // so the background does not scroll with the tiles.
                                            using (FrameLayout.LayoutParams frameParams = new FrameLayout.LayoutParams(
                                                screenWidth, screenHeight))
                                            {
                                                frameParams.Gravity = GravityFlags.Bottom | GravityFlags.Left;
                                                frameLayout.AddView(bgImageView, frameParams);
                                            }

                                            res.AddView(frameLayout, rl);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Anchored to all four parent edges, the scroll view fills the root over the
                // background.
                using (RelativeLayout.LayoutParams sl = new RelativeLayout.LayoutParams(
                    ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent))
                {
                    sl.AddRule(LayoutRules.AlignParentBottom);
                    sl.AddRule(LayoutRules.AlignParentLeft);
                    sl.AddRule(LayoutRules.AlignParentRight);
                    sl.AddRule(LayoutRules.AlignParentTop);
                    res.AddView(this.apScrollView, sl);
                }
                List<ListItemModel> list = model.getListItems();
                // "5" is used for screens wider than 800 px and "4" otherwise. For example, a 1080
                // px wide screen passes "5" to getGridColumns.
                string passNr = "4";
                if (screenWidth > 800)
                {
                    passNr = "5";
                }
                grid.ColumnCount = model.getGridColumns(passNr);
                // A count of zero or less skips all tile building and the refresh button, leaving
                // the background and an empty scroll view. It also keeps the divisions below from
                // dividing by zero.
                if (grid.ColumnCount > 0)
                {
                    if(model.isTGrid())
                    {
                        // Called once, before the TGrid items below queue their background image
                        // loads.
                        Apjava.BackgroundLoading.NewTaskGroup();
                        foreach (ListItemModel listItem in list)
                        {
                            // In a TGrid the row count is the lowest bottom edge of any item. An
                            // item at gridY 2 with height 3 needs 5 rows.
                            grid.RowCount = System.Math.Max(grid.RowCount, listItem.getGridY() + listItem.getGridHeight());
                        }
                    }
                    else
                    {
                        // This is ceiling division. 10 items in 4 columns give 2 full rows, plus 1
                        // for the remainder, so 3 rows.
                        grid.RowCount = list.Count / grid.ColumnCount;
                        if (list.Count % grid.ColumnCount != 0)
                        {
                            grid.RowCount++;
                        }
                    }
                    // Cells are columnWidth pixels wide: 1080 / 4 = 270 px. The integer division
                    // drops the leftover pixels.
                    int columnWidth = (screenWidth / grid.ColumnCount);
                    // Start value for the sequential IDs given to each tile's frame, image and
                    // text view, three per item.
                    int viewIdCounter = 12356;

                    // A plain grid always has labels. A TGrid has them only when the model
                    // declares a grid label.
                    bool hasLabel = !model.isTGrid() || model.hasGridlabel();

                    // With no label, every inset and margin is zero, so images cover the whole
                    // tile.
                    int defaultMargin = hasLabel ? ThreeDip : 0;
                    int topInset = hasLabel ? SixDip : 0;
                    int sideInset = hasLabel ? SixDip : 0;
                    int bottomInset = 0;
                    int labelSpace = 0;

                    int labelBottomMargin = hasLabel ? ThreeDip : 0;

                    // Measures a one-line, bold, 11 dip sample at the label width to learn the
                    // label height before any tile exists. The styling must match the item labels
                    // set further down.
                    int measuredLabelHeight = 0;
                    using (TextView measureView = new TextView(MainActivity.CURRENT))
                    {
                        measureView.SetMaxLines(1);
                        measureView.Gravity = GravityFlags.Center;
                        measureView.Typeface = FontUtils.contentBoldFont();
                        measureView.SetTextSize(Android.Util.ComplexUnitType.Dip, 11f);
                        measureView.Text = "ABC";
                        int widthSpec = View.MeasureSpec.MakeMeasureSpec(columnWidth - defaultMargin - defaultMargin, MeasureSpecMode.Exactly);
                        int heightSpec = View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
                        measureView.Measure(widthSpec, heightSpec);
                        measuredLabelHeight = measureView.MeasuredHeight;
                    }

                    int labelHeight = hasLabel ? measuredLabelHeight : 0;
                    // Extra height each grid row gets for its label strip. labelSpace is 0, so
                    // this is the label height plus its bottom margin.
                    int itemHeight = labelSpace + labelHeight + labelBottomMargin;
                    int itemCount = 0;

                    foreach (ListItemModel listItem in list)
                    {
                        int gridX;
                        int gridY;

                        if (model.isTGrid())
                        {
                            gridX = listItem.getGridX();
                            gridY = listItem.getGridY();
                        }
                        else
                        {
                            // Plain grids place items row by row. Item 6 in 4 columns lands at
                            // column 2, row 1.
                            gridX = itemCount % grid.ColumnCount;
                            gridY = itemCount / grid.ColumnCount;
                        }
                        itemCount++;
                        // Spans in cells. They feed both the GridLayout specs and the tile's pixel
                        // size.
                        int width = listItem.getGridWidth();
                        int height = listItem.getGridHeight();
                        using (GridLayout.LayoutParams param = new GridLayout.LayoutParams())
                        {
                            param.ColumnSpec = GridLayout.InvokeSpec(gridX, width);
                            param.RowSpec = GridLayout.InvokeSpec(gridY, height);
                            // Tile size in pixels. For example, a 2x1 item with columnWidth 270
                            // and itemHeight 40 is 540 wide and 270 + 40 = 310 tall.
                            param.Width = columnWidth * width;
                            param.Height = columnWidth * height + (itemHeight * height);

                            using (FrameLayout frameLayout = new FrameLayout(MainActivity.CURRENT))
                            {
                                frameLayout.Id = viewIdCounter++;
                                frameLayout.Clickable = true;
                                // The handler captures this iteration's listItem. Tapping an item
                                // without an action only logs.
                                frameLayout.Click += (sender, e) =>
                                {
                                    if (!listItem.hasAction())
                                    {
                                        AppModel.log("no action!");
                                        return;
                                    }
                                    ViewAction.fire(listItem.getActionTarget(), true);
                                    return;
                                };

                                using (ImageView imageView = new ImageView(MainActivity.CURRENT))
                                {
                                    imageView.Id = viewIdCounter++;
                                    // Only plain-grid tiles get the state drawable background,
                                    // built from transparent and HoloLightBlue. TGrid tiles get
                                    // their highlight from the image overlay instead.
                                    if (!model.isTGrid())
                                    {
                                        using (Drawable d = ImageUtils.createStateDrawable(
                                            Android.Graphics.Color.Transparent, new Android.Graphics.Color(HoloLightBlue)))
                                        {
                                            frameLayout.Background = d;
                                        }
                                    }
                                    using (TextView textView = new TextView(MainActivity.CURRENT))
                                    {
                                        textView.Id = viewIdCounter++;
                                        // The image area is the tile minus the side and top insets
                                        // and the label strip, anchored to the top.
                                        using (FrameLayout.LayoutParams imageViewParams = new FrameLayout.LayoutParams(
                                            param.Width - sideInset - sideInset,
                                            param.Height - topInset - bottomInset - itemHeight))
                                        {
                                            imageViewParams.SetMargins(sideInset, topInset, sideInset, bottomInset);
                                            imageViewParams.Gravity = GravityFlags.Top;
                                            frameLayout.AddView(imageView, imageViewParams);
                                        }
                                        // The label strip is labelHeight tall, inset by
                                        // defaultMargin on each side, and anchored to the bottom.
                                        using (FrameLayout.LayoutParams textViewParams = new FrameLayout.LayoutParams(
                                            param.Width - defaultMargin - defaultMargin,
                                            labelHeight))
                                        {
                                            textViewParams.SetMargins(defaultMargin, labelSpace, defaultMargin, labelBottomMargin);
                                            textViewParams.Gravity = GravityFlags.Bottom;
                                            frameLayout.AddView(textView, textViewParams);
                                        }
                                        textView.Text = listItem.getGridText();
                                        textView.SetMaxLines(1);
                                        textView.Gravity = GravityFlags.Center;
                                        textView.Typeface = FontUtils.contentBoldFont();
                                        textView.SetTextSize(Android.Util.ComplexUnitType.Dip, 11f);
                                        // The label colour falls back in this order: the item's
                                        // grid fg colour, the item's fg colour, the parent's fg
                                        // colour, then black.
                                        Android.Graphics.Color fgColor = Android.Graphics.Color.Black;
                                        if (listItem.hasGridFgColor())
                                        {
                                            fgColor = listItem.getGridFgColor();
                                        }
                                        else if (listItem.hasFgColor())
                                        {
                                            fgColor = listItem.getFgColor();
                                        }
                                        else if (listItem.getParentModel().hasFgColor())
                                        {
                                            fgColor = listItem.getParentModel().getFgColor();
                                        }
                                        using (ColorStateList colorStateList = ImageUtils.createColorStateList(
                                                        fgColor, Android.Graphics.Color.White))
                                        {
                                            textView.SetTextColor(colorStateList);
                                        }
                                        // Without a label, the TextView is still added to the
                                        // frame but set to Gone.
                                        if (!hasLabel)
                                        {
                                            textView.Visibility = ViewStates.Gone;
                                        }
                                    }
                                    // FitCenter keeps the aspect ratio inside labelled tiles.
                                    // FitXy stretches the image over unlabelled tiles.
                                    if (hasLabel)
                                    {
                                        imageView.SetScaleType(ImageView.ScaleType.FitCenter);
                                    }
                                    else
                                    {
                                        imageView.SetScaleType(ImageView.ScaleType.FitXy);
                                    }
                                    if (listItem.hasGridImage() && listItem.getGridImage().Length > 0)
                                    {
                                        string gridImage = listItem.getGridImage();
                                        // Items that need the subapp download overlay swap to the
                                        // overlay icon name before the image lookup.
                                        if (listItem.requiresSubappDownloadOverlay())
                                        {
                                            gridImage = ListItemModel.getSubappDownloadOverlayIconName(gridImage);
                                        }
                                        ImageInfo image = ImageUtils.getImage(gridImage);
                                        // The bitmap is decoded at the tile's full pixel width.
                                        int imageWidth = columnWidth * listItem.getGridWidth();
                                        if (model.isTGrid())
                                        {
                                            // In a TGrid the bitmap decodes inside the runnable
                                            // handed to bgLoad. The drawable is then applied
                                            // through RunOnUiThread, since views may only be
                                            // changed on the UI thread.
                                            Apjava.BackgroundLoading bgLoad = new Apjava.BackgroundLoading(imageView);
                                            Java.Lang.IRunnable run = new Java.Lang.Runnable(() =>
                                            {
                                                Bitmap bitmap = image.asBitmap(imageWidth, Bitmap.Config.Rgb565);
                                                MainActivity.CURRENT.RunOnUiThread(() =>
                                                {
                                                    // A Transparent select colour counts as unset and is
                                                    // replaced by grey at alpha 120. The state drawable
                                                    // pairs the plain bitmap with the bitmap under that
                                                    // overlay.
                                                    Android.Graphics.Color overlay = model.getTgridSelectColor();
                                                    if (overlay.Equals(Android.Graphics.Color.Transparent))
                                                    {
                                                        overlay = Android.Graphics.Color.Argb(120, 120, 120, 120);
                                                    }
                                                    using (ColorDrawable colorDrawable = new ColorDrawable(overlay))
                                                    {
                                                        using (BitmapDrawable bitmapDrawable = new BitmapDrawable(bitmap))
                                                        {
                                                            using (LayerDrawable layer = new LayerDrawable(new Drawable[] { bitmapDrawable, colorDrawable }))
                                                            {
                                                                using (ImageView targetView = bgLoad.ImageView)
                                                                {
                                                                    targetView.SetImageDrawable(ImageUtils.createStateDrawable(bitmapDrawable, layer));
                                                                    targetView.Invalidate();
                                                                    bgLoad.ImageView = null;
                                                                    bgLoad.Dispose();
                                                                    bitmap.Dispose();
                                                                }
                                                            }
                                                        }
                                                    }
                                                });
                                            });
                                            bgLoad.Load(run);
                                        }
                                        else
                                        {
                                            // Plain grids decode the bitmap right away, on the
                                            // thread building the layout.
                                            using (Bitmap bitmap = image.asBitmap(imageWidth, Bitmap.Config.Rgb565))
                                            {
                                                imageView.SetImageBitmap(bitmap);
                                            }
                                        }
                                    }

                                }

                                // The GridLayout.LayoutParams place the tile at its column and row
                                // spec, with the computed pixel size.
                                grid.AddView(frameLayout, param);
                            }
                        }
                    }
                    // The refresh button is added only when the model has an update item and the
                    // current app is not a subapp. Because it sits inside the column-count check,
                    // a zero-column grid never gets it.
                    if (model.getUpdateItem() != null && !AppModel.CurrentApp.IsSubapp)
                    {
                        this.ToolbarItems.Add(new ToolbarItem(ToolbarItemKind.REFRESH, () => {
                            ViewAction.updateAction(AppModel.CurrentApp.getID(), false, true);
                        }));
                    }
                }
                return res;
            }
        }
    }
}
