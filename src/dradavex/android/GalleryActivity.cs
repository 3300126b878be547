/*
 * Shows a gallery model's images as swipeable pages with a row of dots underneath, either as a
 * full-screen activity or inline through GalleryLayout. GalleryActivity reads a gallery ID from
 * its intent, looks up the model and lets GalleryLayout build the screen. GalleryLayout puts a
 * ViewPager, fed by GalleryAdapter, above the dot row from GalleryPageIndicator, and moves the
 * selected dot when the page changes. GalleryAdapter wraps each page's image in a frame and hands
 * the pager a GalleryItem as the page key. It then matches pages to views through that item's
 * View. The pager and the indicator draw their view IDs from the shared newID counter.
 */
using System;
using System.Collections.Generic;
using Android.Widget;
using Android.Views;
using Android.Support.V4.View;
using shared_base;
using Android.App;
using Android.OS;

namespace dradavex.android
{
    [Activity(Label = "", Theme = "@android:style/Theme.Holo.Light.NoActionBar.Fullscreen", ExcludeFromRecents = true)]
    public class GalleryActivity : Activity
    {
        private GalleryLayout GalleryLayout { get; set; }

        public static int newID()
        {
            // Post-increment: the first call returns 1024, the next 1025, and so on for the whole
            // process, so IDs from different galleries are not reused.
            return idCount++;
        }

        public static string GALLERY_ID_KEY = "gallery_id";
        private static int idCount = 1024;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Capture Extra Data
            string galleryId = this.Intent.GetStringExtra(GalleryActivity.GALLERY_ID_KEY);
            // With a missing extra, or an ID whose model is not a GalleryViewModel, no content
            // view is set and the activity stays empty.
            if (galleryId != null)
            {
                PageModel pageModel = AppModel.CurrentApp.lookupView(galleryId);
                if (pageModel is GalleryViewModel)
                {
                    GalleryViewModel galleryViewModel = (GalleryViewModel)pageModel;
                    this.GalleryLayout = new GalleryLayout();
                    using (var relativeLayout = this.GalleryLayout.create(galleryViewModel, this, false, null))
                    {
                        this.SetContentView(relativeLayout);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A Java.Lang.Object subclass so it can be returned to the pager as the key for a page; View
    /// holds the frame that was added to the container.
    /// </summary>
    public class GalleryItem : Java.Lang.Object
    {
        public int Position { get; set; }
        public string ImageName { get; set; }
        public View View { get; set; }
    }

    public class GalleryAdapter : PagerAdapter
    {
        private List<string> imageNames;
        private bool inline;
        private GalleryViewModel model;
        public GalleryAdapter(GalleryViewModel model, bool inline = false)
        {
            // The image list is read once, so Count and the positions stay fixed for this adapter.
            imageNames = model.getImages();
            this.model = model;
            this.inline = inline;
        }

        public override int Count
        {
            get { return imageNames.Count; }
        }

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            using (var imageView = new ImageView(container.Context))
            {
                imageView.SetScaleType(ImageView.ScaleType.FitCenter);
                ImageInfo ii = ImageUtils.getImage(imageNames[position]);
                using (var bitmap = ii.asBitmap(-1, null))
                {
                    imageView.SetImageBitmap(bitmap);

                    GalleryItem galleryItem = new GalleryItem();
                    galleryItem.Position = position;
                    galleryItem.ImageName = imageNames[position];

                    // The image may be shown at up to twice the bitmap size, but the frame is
                    // capped at the screen size. A 400×300 bitmap on a 1080×1920 screen gets an
                    // 800×600 frame. An 800×1200 bitmap allows 1600×2400 but is capped to
                    // 1080×1920.
                    int maxWidth = bitmap.Width * 2;
                    int maxHeight = bitmap.Height * 2;

                    imageView.SetMaxWidth(maxWidth);
                    imageView.SetMaxHeight(maxHeight);

                    FrameLayout frameLayout = new FrameLayout(container.Context);

                    using (var frameLayoutParams = new FrameLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.WrapContent, Android.Views.ViewGroup.LayoutParams.WrapContent))
                    {
                        frameLayoutParams.Gravity = Android.Views.GravityFlags.Center;
                        frameLayoutParams.Width = System.Math.Min(maxWidth, container.Context.Resources.DisplayMetrics.WidthPixels);
                        frameLayoutParams.Height = System.Math.Min(maxHeight, container.Context.Resources.DisplayMetrics.HeightPixels);
                        frameLayout.AddView(imageView, frameLayoutParams);
                    }
                    galleryItem.View = frameLayout;

                    container.AddView(galleryItem.View);

                    imageView.Click += (sender, e) =>
                    {
                        AppModel.log("click on inline gallery: " + inline);
                        // Only an inline gallery reacts to a tap, by opening its model through the
                        // GUI; a full-screen one just logs it.
                        if (inline)
                        {
                            State.getState().Gui.showModel(model);
                        }
                    };

                    return galleryItem;
                }
            }
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            // Removes the frame stored in the item and then drops the item's reference to it.
            container.RemoveView(((GalleryItem)@object).View);
            ((GalleryItem)@object).View.Dispose();
            ((GalleryItem)@object).View = null;
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object @object)
        {
            // A view belongs to a key only when the key is a GalleryItem whose View is that same
            // view.
            return @object is GalleryItem && ((GalleryItem)@object).View == view;
        }
    }

    public class GalleryLayout
    {
        public GalleryLayout()
        {
        }

        public GalleryViewModel Model { get; set; }
        public GalleryPageIndicator PageIndicator { get; set; }

        public RelativeLayout create(GalleryViewModel model, Activity context, bool inline, BlockModel parentBlock)
        {
            RelativeLayout relativeLayout = new RelativeLayout(context);
            this.Model = model;

            using (var viewPager = new ViewPager(context))
            {
                viewPager.Adapter = new GalleryAdapter(model, inline);

                if (inline)
                {
                    relativeLayout.SetBackgroundColor(Android.Graphics.Color.Transparent);
                }
                else
                {
                    // Inline galleries stay transparent over their host; full-screen ones use the
                    // model's background colour or black.
                    Android.Graphics.Color color = model.hasBgColor() ? model.getBgColor() : Android.Graphics.Color.Black;
                    relativeLayout.SetBackgroundColor(color);
                }

                viewPager.PageSelected += new EventHandler<ViewPager.PageSelectedEventArgs>((object sender, ViewPager.PageSelectedEventArgs e) =>
                {
                    int position = e.Position;
                    // PageIndicator is assigned just after this handler is attached and before any
                    // page event can arrive. A null view group makes the indicator look up its row
                    // by ID.
                    PageIndicator.select(position, null);
                });
                viewPager.Id = GalleryActivity.newID();
                this.PageIndicator = new GalleryPageIndicator();
                using (LinearLayout pageIndicatorLayout = this.PageIndicator.create(model, viewPager.Adapter.Count, context, 0))
                {
                    using (var fillPagerParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent))
                    {
                        fillPagerParams.AddRule(LayoutRules.AlignParentLeft);
                        fillPagerParams.AddRule(LayoutRules.AlignParentRight);
                        fillPagerParams.AddRule(Android.Widget.LayoutRules.AlignParentTop);
                        // The Above rule uses the dot row's ID, which create sets, so the pager
                        // fills the space above the dots.
                        fillPagerParams.AddRule(LayoutRules.Above, pageIndicatorLayout.Id);

                        relativeLayout.AddView(viewPager, fillPagerParams);
                    }

                    using (var pageIndicatorParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent))
                    {
                        pageIndicatorParams.AddRule(LayoutRules.CenterHorizontal);
                        pageIndicatorParams.AddRule(LayoutRules.AlignParentBottom);
                        relativeLayout.AddView(pageIndicatorLayout, pageIndicatorParams);
                    }
                }
                return relativeLayout;
            }
        }
    }
}
