/*
 * Feeds a list view model's items to an Android ListView. The constructor loads the items, applies
 * the first default sort when the model is a DynamicListViewModel, and registers an update
 * listener that re-runs the latest sort. sort reloads the items from the model, orders and trims
 * them, records the sort in shared State and notifies the list. GetView inflates the row layout
 * and sets fonts only when it has no view to reuse; populateListItemView then fills each row's
 * text, icon, action button and background. free unregisters the listener.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Android.OS;
using System;
using System.Collections.Generic;
using Java.Util;
using Android.Support.V4.App;
using Android.Content;
using NotificationCompat = Android.Support.V4.App.NotificationCompat;
using shared_base;

namespace dradavex.android
{
    public class ApListAdapter : BaseAdapter
    {
        /// <summary>
        /// Replaced on every requestItemsFromModel call. Positions passed to the adapter index this
        /// list.
        /// </summary>
        private List<ListItemModel> listItemModels;
        private ListViewModel model;
        private ModelUpdateListener updateListener;

        public ApListAdapter(ListViewModel model)
        {
            this.model = model;
            // Items load before any sorting. Without a default sort they stay in model order.
            requestItemsFromModel();
            if (model is DynamicListViewModel)
            {
                // Only a DynamicListViewModel gets sorts. For other models Sorts stays null.
                Sorts = TeltatiaSort.getSorts((DynamicListViewModel)model, model.ReferencePoint);
                foreach (TeltatiaSort sort in Sorts)
                {
                    if (sort.DefaultSort)
                    {
                        // The first sort flagged DefaultSort wins; break ignores any later
                        // defaults.
                        this.sort(sort);
                        break;
                    }
                }
            }
            // Every model update re-runs sort with LatestSort. If LatestSort is null, this just
            // reloads the items unsorted and notifies the list.
            this.updateListener = new ModelUpdateListener(() => { this.sort(this.LatestSort); });
            model.addModelUpdateListener(this.updateListener);
        }

        public List<TeltatiaSort> Sorts
        {
            get;
            private set;
        }

        public TeltatiaSort LatestSort
        {
            get;
            set;
        }

        public void free()
        {
            if (this.updateListener != null)
            {
                this.model.removeModelUpdateListener(this.updateListener);
                this.updateListener.free();
                this.updateListener = null;
            }
        }

        /// <summary>
        /// No bounds check. An index outside the list throws ArgumentOutOfRangeException.
        /// </summary>
        public ListItemModel itemAt(int index)
        {
            return listItemModels[index];
        }

        private void requestItemsFromModel()
        {
            this.listItemModels = this.model.getListItems();
            AppModel.log("listItemModels count: " + this.listItemModels.Count + " " + this.model.GetType().ToString());
        }

        public void sort(TeltatiaSort sort)
        {
            this.LatestSort = sort;
            // The key joins the two node attributes with '#', with a missing attribute counting as
            // an empty string. Each key keeps only its latest sort.
            string key = this.model.getNode().getAttribute("available_listings", string.Empty) + "#" + this.model.getNode().getAttribute("available_listings_top", string.Empty);
            shared_base.State.getState().LatestSorts[key] = sort;
            // Reloading first makes each sort start from the model's full list, not from a list an
            // earlier sort already trimmed.
            this.requestItemsFromModel();
            if (sort != null)
            {
                // The sort acts as the comparer. getSkipCount gives how many items to drop from
                // the end: 10 items with a skip of 3 keep the first 7.
                this.listItemModels.Sort(sort);
                int posToRemove = sort.getSkipCount(this.listItemModels);
                if (posToRemove > 0)
                {
                    this.listItemModels.RemoveRange(this.listItemModels.Count - posToRemove, posToRemove);
                }
            }
            // Notifying after the list is replaced makes the ListView re-read Count and rebuild
            // its rows.
            this.NotifyDataSetChanged();
        }

        public override bool IsEmpty
        {
            get
            {
                return this.listItemModels.Count == 0;
            }
        }

        public override int Count
        {
            get
            {
                return this.listItemModels.Count;
            }
        }

        /// <summary>
        /// Both GetItemId and GetItem return only the position. Row content always comes from
        /// listItemModels at that position.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override Boolean HasStableIds
        {
            get
            {
                return true;
            }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return Java.Lang.Integer.ValueOf(position);
        }

        /// <summary>
        /// There is a single row type, so any recycled convertView can be filled with any item.
        /// </summary>
        public override int ViewTypeCount
        {
            get
            {
                return 1;
            }
        }

        public override int GetItemViewType(int position)
        {
            return 0;
        }

        public override bool AreAllItemsEnabled()
        {
            return true;
        }

        public override bool IsEnabled(int position)
        {
            return true;
        }

        /// <summary>
        /// Null title, subtitle and badge become empty strings. Each view with empty text is set to
        /// Gone.
        /// </summary>
        public static void populateListItemView(View convertView, ListItemModel item)
        {
            string text = item.Title;
            string iconName = item.getImageName();
            if (item.requiresSubappDownloadOverlay())
            {
                iconName = ListItemModel.getSubappDownloadOverlayIconName(iconName);
            }
            string subText = item.SubTitle;
            string badgeText = item.Badge;
            if (text == null)
            {
                text = string.Empty;
            }
            if (subText == null)
            {
                subText = string.Empty;
            }
            if (badgeText == null)
            {
                badgeText = string.Empty;
            }
            // The row view must contain all five IDs. A missing one makes FindViewById return
            // null, and the first use below throws.
            using (TextView tv = (TextView)convertView.FindViewById(Resource.Id.ViewListItemTitle))
                using (TextView subTV = (TextView)convertView.FindViewById(Resource.Id.ViewListItemSubText))
                    using (TextView badgeTV = (TextView)convertView.FindViewById(Resource.Id.ViewListItemBadgeText))
                        using (ImageView iv = (ImageView)convertView.FindViewById(Resource.Id.ViewListItemIcon))
                            using (ImageView actionImageView = (ImageView)convertView.FindViewById(Resource.Id.list_item_action_button))
                            {
                                tv.Text = text;
                                tv.Focusable = false;
                                tv.SetTextColor(item.hasFgColor() ? item.getFgColor() : Color.Black);
                                tv.Visibility = text.Length > 0 ? ViewStates.Visible : ViewStates.Gone;
                                subTV.Text = subText;
                                subTV.Focusable = false;
                                subTV.SetTextColor(item.hasFgColor() ? item.getFgColor() : Color.Black);
                                subTV.Visibility = subText.Length > 0 ? ViewStates.Visible : ViewStates.Gone;
                                badgeTV.Text = badgeText;
                                badgeTV.Focusable = false;
                                badgeTV.Visibility = badgeText.Length > 0 ? ViewStates.Visible : ViewStates.Gone;
                                // A null or empty icon name skips the lookup and hides the icon.
                                ImageInfo image = iconName == null || iconName.Length == 0 ? null : ImageUtils.getImage(iconName);
                                iv.Focusable = false;
                                if (image != null)
                                {
                                    iv.Visibility = ViewStates.Visible;

                                    using (Bitmap bitmap = image.asBitmap())
                                    {
                                        iv.SetImageBitmap(bitmap);
                                    }
                                }
                                else
                                {
                                    iv.Visibility = ViewStates.Gone;
                                }
                                // The action button shows for items with an action or an
                                // exportable calendar event.
                                bool hasActionButton = item.hasAction() || item.isExportableKalendarEvent();
                                actionImageView.Visibility = hasActionButton ? ViewStates.Visible : ViewStates.Gone;
                                // A non-zero priority with a gradient or colour set on the app
                                // decides the background first. Otherwise the order is the item
                                // gradient, the parent gradient, the app gradient, then a plain
                                // colour.
                                int priority = item.getPriority();
                                if(priority != 0 && AppModel.CurrentApp.hasPriorityGradient(priority))
                                {
                                    using (Drawable drawable = AppModel.CurrentApp.getPriorityGradient(priority))
                                    {
                                        convertView.Background = drawable;
                                    }
                                }
                                else if (priority != 0 && AppModel.CurrentApp.hasPriorityColor(priority))
                                {
                                    using (ColorDrawable back = new ColorDrawable(AppModel.CurrentApp.getPriorityColor(priority)))
                                    {
                                        convertView.Background = back;
                                    }
                                }
                                else
                                {
                                    if (item.hasItemGradient())
                                    {
                                        using (Drawable drawable = item.getItemGradient())
                                        {
                                            convertView.Background = drawable;
                                        }
                                    }
                                    else if(item.getParentModel() != null && item.getParentModel().hasItemGradient())
                                    {
                                        using (Drawable drawable = item.getParentModel().getItemGradient())
                                        {
                                            convertView.Background = drawable;
                                        }
                                    }
                                    else if(AppModel.CurrentApp.hasItemGradient())
                                    {
                                        using (Drawable drawable = AppModel.CurrentApp.getItemGradient())
                                        {
                                            convertView.Background = drawable;
                                        }
                                    }
                                    else
                                    {
                                        // The plain colour is the item's bg colour, else the
                                        // parent's bg colour, else white when there is no parent.
                                        Color cont = item.getParentModel() != null
                                                ? item.getParentModel().getBgColor()
                                                : Color.White;
                                        using (ColorDrawable back = new ColorDrawable(item.hasBgColor() ? item.getBgColor() : cont))
                                        {
                                            convertView.Background = back;
                                        }
                                    }
                                }

                                convertView.Focusable = false;
                            }
        }

        /// <summary>
        /// Fonts and text sizes are set only on a freshly inflated row. A recycled row keeps them,
        /// so only its content is refilled.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            if (convertView == null)
            {
                View v = MainActivity.CURRENT.LayoutInflater.Inflate(Resource.Layout.listitemview, parent, false);
                using (TextView tv = (TextView)v.FindViewById(Resource.Id.ViewListItemTitle))
                    using (TextView subTV = (TextView)v.FindViewById(Resource.Id.ViewListItemSubText))
                        using (TextView badgeTV = (TextView)v.FindViewById(Resource.Id.ViewListItemBadgeText))
                        {
                            tv.Typeface = FontUtils.headerFont();
                            tv.SetTextSize(Android.Util.ComplexUnitType.Sp, FontUtils.getFontSizeContent());
                            subTV.Typeface = FontUtils.contentFont();
                            subTV.SetTextSize(Android.Util.ComplexUnitType.Sp, FontUtils.getFontSizeContent());
                            badgeTV.Typeface = FontUtils.contentFont();
                            badgeTV.SetTextSize(Android.Util.ComplexUnitType.Sp, FontUtils.getFontSizeContent());
                        }

                // The position must be inside listItemModels; out-of-range positions throw.
                ListItemModel item = this.listItemModels[position];
                populateListItemView(v, item);
                return v;
            }
            else
            {
                ListItemModel item = this.listItemModels[position];
                populateListItemView(convertView, item);
                return convertView;
            }
        }
    }
}
