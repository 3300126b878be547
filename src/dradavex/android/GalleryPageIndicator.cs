/*
 * Draws a row of dots, one per gallery page, and marks the current page. create makes one
 * ImageView per page, records their IDs and colours every dot. select can then be called again
 * with a null view group, in which case the row is found by ID in the activity. create must run
 * first, because select relies on the IDs, sizes and colours it stores.
 */
using System;
using Android.Graphics.Drawables.Shapes;
using Android.Graphics.Drawables;
using Android.Widget;
using Android.Views;
using Android.Graphics;
using Android.App;
using Android.Content;
using shared_base;

namespace dradavex.android
{
    public class GalleryPageIndicator
    {
        private int[] imageViewIDs;
        private int imageWidth;
        private int imageHeight;

        public GalleryPageIndicator()
        {
        }

        private Android.App.Activity context;
        private int pageIndicatorContainerID;
        private Color selectedDot;
        private Color unselectedDot;
        public LinearLayout create(GalleryViewModel model, int count, Android.App.Activity context, int initialSelection = 0)
        {
            this.context = context;
            AppModel appModel = AppModel.CurrentApp;
            // The app's page-dot colours are used when they are set; otherwise selected dots are
            // white and the others grey.
            selectedDot = appModel.hasPageDotSelectedColor() ? appModel.getPageDotSelectedColor() : Color.White;
            unselectedDot = appModel.hasPageDotUnselectedColor() ? appModel.getPageDotUnselectedColor() : Color.Gray;

            LinearLayout pageIndicator = new LinearLayout(context);
            pageIndicatorContainerID = GalleryActivity.newID();
            pageIndicator.Id = pageIndicatorContainerID;
            pageIndicator.Orientation = Android.Widget.Orientation.Horizontal;
            this.imageViewIDs = new int[count];

            this.imageHeight = GuiView.TenDip * 3;
            // Each dot cell is the smaller of 2 × TenDip and the screen width divided by count; a
            // gallery without images divides by one and gets no dots.
            this.imageWidth = Math.Min(GuiView.TenDip * 2, context.Resources.DisplayMetrics.WidthPixels / Math.Max(count, 1)); 

            for (int i = 0; i < count; i++)
            {
                using (var imageView = new ImageView(context))
                {
                    imageView.Id = GalleryActivity.newID();
                    this.imageViewIDs[i] = imageView.Id;
                    imageView.SetScaleType(ImageView.ScaleType.Center);
                    using (var layoutParams = new LinearLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.WrapContent, Android.Views.ViewGroup.LayoutParams.WrapContent))
                    {
                        layoutParams.Height = imageHeight;
                        layoutParams.Width = imageWidth;
                        pageIndicator.AddView(imageView, layoutParams);
                    }
                }
            }
            // The new row is passed in because it is not yet attached to the activity, where an ID
            // lookup could not find it.
            select(initialSelection, pageIndicator);
            return pageIndicator;
        }

        public void select(int position, ViewGroup viewGroup)
        {
            for (int i = 0; i < this.imageViewIDs.Length; i++)
            {
                // Exactly one dot is coloured as selected. A position outside 0..count-1 leaves
                // every dot unselected.
                this.set(i, i == position, viewGroup);
            }
        }

        private void set(int position, bool selected, ViewGroup viewGroup)
        {
            bool disposeAfterUse = false;
            if (viewGroup == null)
            {
                viewGroup = (ViewGroup)context.FindViewById(pageIndicatorContainerID);
                // Only a group found here is disposed after use; a group passed in by the caller
                // is left alone. If the row is not in the activity, nothing is drawn.
                disposeAfterUse = viewGroup != null;
            }
            if (viewGroup != null)
            {
                using (var ovalShape = new OvalShape())
                {
                    using (ShapeDrawable shape = new ShapeDrawable(ovalShape))
                    {
                        // The dot is two thirds of the cell width, using integer division: a
                        // 60-pixel cell gives a 40-pixel dot, and a 20-pixel cell gives 13.
                        int size = imageWidth * 2 / 3;
                        shape.SetIntrinsicHeight(size);
                        shape.SetIntrinsicWidth(size);
                        shape.Paint.Color = selected ? selectedDot : unselectedDot;
                        shape.Paint.AntiAlias = true;
                        shape.Paint.SetStyle(Paint.Style.FillAndStroke);
                        using (var imageView = (ImageView)viewGroup.FindViewById(imageViewIDs[position]))
                        {
                            imageView.SetImageDrawable(shape);
                        }
                    }
                }
                if (disposeAfterUse)
                {
                    viewGroup.Dispose();
                }
            }
        }
    }
}
