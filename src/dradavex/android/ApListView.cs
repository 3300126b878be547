using System;
using System.Collections.Generic;
using shared_base;
using Android;
using Android.Content;
using Android.Views;
using Android.Widget;
using ZXing.Mobile;
using ZXing.Common;
using ZXing;
using Android.Graphics;
using Java.Lang;
using Android.Graphics.Drawables;
using Android.Content.Res;
using Android.Util;
using Android.Telephony;
using System.Linq;
using Android.Text;
using Java.Security;
using Java.IO;
using Java.Net;
using Android.Provider;
using Android.Hardware;
using Android.Locations;
using System.Globalization;
using Android.OS;
using Android.Database.Sqlite;
using Android.Runtime;
using Android.Media;

namespace dradavex.android
{
    /// <summary>
    /// Screen for a ListViewModel. It is also the query text listener of its own search view, so
    /// the two IOnQueryTextListener methods below receive the search box events.
    /// </summary>
    public class ApListView : GuiView, SearchView.IOnQueryTextListener
    {
        /// <summary>
        /// Query text seen by the previous OnQueryTextChange call; it is compared with the new text
        /// to detect the moment the box is cleared.
        /// </summary>
        private string previousQueryText = string.Empty;
        private ListViewModel model;
        private ApListAdapter adapter;
        private ListView listView;
        private ApHeaderView headerView;

        public ApListView (ListViewModel model) : base(model)
        {
            this.model = model;
            this.adapter = new ApListAdapter (model);

            // The views built in this block are handed to Android before each using ends, so
            // disposing only ends the C# handles; the layout stays attached through setContent.
            using (LinearLayout mainLayout = new LinearLayout (MainActivity.CURRENT))
            {
                mainLayout.Orientation = Orientation.Vertical;

                this.listView = new ListView (MainActivity.CURRENT);
                this.headerView = new ApHeaderView(model, 0);
                // The header is added with isSelectable false, so taps on it raise no ItemClick.
                this.listView.AddHeaderView (headerView, null, false);

                if (model.hasCopyright ())
                {
                    FakeXmlNode copyrightNode = new FakeXmlNode ("content", model.getCopyright (), new string[] { "foreground_color", "#4C566C" }, null);
                    ContentModel copyrightModel = new ContentModel (copyrightNode, null);
                    copyrightModel.CopyrightModel = true;
                    ApCellView view = new ApCellView (copyrightModel);
                    this.listView.AddFooterView (view, null, false);
                }

                this.listView.CacheColorHint = Color.Transparent;
                this.listView.Adapter = this.adapter;
                // Pressed-row selector: the light blue colour inset by 0, 1, 0 and 2 pixels (left,
                // top, right, bottom), so a thin band above and below the row stays uncoloured.
                using (var lightBlue = new ColorDrawable (new Color (HoloLightBlue)))
                using (var inset = new InsetDrawable (lightBlue, 0, 1, 0, 2))
                    this.listView.Selector = inset;

                // FirstVisibleItem is a list position that counts the header row;
                // doRequestProperFocus later passes it back to SetSelection, which uses the same
                // positions.
                this.listView.Scroll += (sender, e) => {
                    if(ViewController != null)
                    {
                        ViewController.ScrollPosition = e.FirstVisibleItem;
                    }
                };

                this.listView.Focusable = true;
                this.listView.FocusableInTouchMode = true;
                this.listView.ItemsCanFocus = false;
                this.listView.Clickable = true;
                // Long taps are enabled only for editable models, matching the ItemLongClick
                // handler that is attached only in that case.
                this.listView.LongClickable = model.isEditable ();
                this.listView.ScrollbarFadingEnabled = true;
                this.listView.VerticalFadingEdgeEnabled = false;
                this.listView.SetHeaderDividersEnabled (false);
                this.listView.ChoiceMode = ChoiceMode.None;
                this.listView.OverScrollMode = OverScrollMode.Always;

                this.listView.ItemClick += (sender, e) => {
                    // The item id, not the position, indexes the adapter. The range check rejects
                    // ids outside 0..Count-1, such as a negative id, before itemAt is called.
                    long listPosition = e.Id;

                    if (listPosition < 0 || listPosition >= this.adapter.Count)
                    {
                        return;
                    }

                    ListItemModel listItem = adapter.itemAt ((int)listPosition);
                    if (!listItem.hasAction ())
                    {
                        // A row that is a calendar event offers the calendar insert, as its arrow
                        // promises.
                        if (listItem.isExportableKalendarEvent ())
                        {
                            ApCellView.exportKalendarEvent (listItem);
                            return;
                        }
                        AppModel.log ("no action!");
                        return;
                    }

                    ViewAction.fire(listItem.getActionTarget(), true);
                };

                if(model.isEditable())
                {
                    this.listView.ItemLongClick += (sender, e) => {
                        // Same id-to-index guard as the tap handler.
                        long listPosition = e.Id;

                        if (listPosition < 0 || listPosition >= this.adapter.Count)
                        {
                            return;
                        }

                        ListItemModel item = adapter.itemAt ((int)listPosition);
                        // Rows without an action count as not removable, so the confirmation is
                        // never shown for them.
                        if (!item.hasAction())
                        {
                            return;
                        }

                        if (model.isEditable ())
                        {
                            SimpleDialog sd = new SimpleDialog ();
                            sd.showDialog(
                                Strings.getString("confirm.remove.item"),
                                new string[]{ Strings.getString("dialog.yes"), Strings.getString("dialog.no") }, (index) => {
                                    // Index 0 is the first button (yes): the item is removed from
                                    // its parent model and the adapter is told to redraw. Index 1
                                    // (no) leaves the list unchanged.
                                    switch(index) {
                                    case 0:
                                        item.getParentModel().removeItem(item);
                                        adapter.NotifyDataSetChanged();
                                        break;
                                    case 1:break;
                                    }
                                }
                            );
                        }
                    };
                }

                // The list and the empty text both fill the layout. Only one is shown at a time,
                // because the ListView toggles its EmptyView by whether the adapter is empty.
                using(LinearLayout.LayoutParams listViewParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.FillParent,  ViewGroup.LayoutParams.FillParent)){
                    mainLayout.AddView (listView, listViewParams);
                }

                using (var emptyView = new TextView (MainActivity.CURRENT)) {
                    emptyView.Text = model.getEmptyContentHint ();
                    emptyView.Gravity = GravityFlags.CenterHorizontal | GravityFlags.CenterVertical;
                    // Starts hidden; the ListView makes it visible when the adapter has no items.
                    emptyView.Visibility = ViewStates.Gone;
                    this.listView.EmptyView = emptyView;

                    using (LinearLayout.LayoutParams textParams = new LinearLayout.LayoutParams (ViewGroup.LayoutParams.FillParent, ViewGroup.LayoutParams.FillParent)) {
                        mainLayout.AddView (emptyView, textParams);
                    }
                }

                setContent (mainLayout);
            }

            // Sorting is offered only for dynamic lists and only when there are at least two
            // sorts; with one sort there would be nothing to choose.
            if (model is DynamicListViewModel)
            {
                // The sorts depend on the model's ReferencePoint and are fetched once here; the
                // toolbar action captures this list.
                List<TeltatiaSort> sorts = TeltatiaSort.getSorts ((DynamicListViewModel)model, model.ReferencePoint);
                if (sorts.Count > 1) {
                    ToolbarItems.Add (new ToolbarItem (ToolbarItemKind.SORT, () => {
                        string[] sortNames = new string [sorts.Count];
                        for (int i = 0; i < sorts.Count; i++) {
                            sortNames [i] = sorts [i].getName ();
                        }

                        SimpleDialog sd = new SimpleDialog ();
                        sd.showDialog (
                            Strings.getString ("sort.button.name"),
                            sortNames,
                            (index) => {
                                // The dialog returns the chosen row index, which maps straight
                                // into sorts because the names were built in the same order.
                                this.adapter.sort (sorts [index]);
                            });
                    }));
                }
            }

            // Opens a chooser for a send intent addressed to the model's single extra address.
            // Subject and body are added only when set, and the body is first passed through
            // applyTemplateToContent with the model.
            if (model.ExtraEmailOption != null) {
                ToolbarItems.Add (new ToolbarItem (ToolbarItemKind.EMAIL, () => {
                    Intent myIntent = new Intent(Intent.ActionSend);
                    myIntent.SetType("plain/text");
                    myIntent.PutExtra (Intent.ExtraEmail, new string[] { model.ExtraEmailOption.Address });
                    if(model.ExtraEmailOption.Subject != null) {
                        myIntent.PutExtra (Intent.ExtraSubject, model.ExtraEmailOption.Subject);
                    }
                    if(model.ExtraEmailOption.Content != null) {
                        myIntent.PutExtra (Intent.ExtraText, model.ExtraEmailOption.applyTemplateToContent (model));
                    }
                    MainActivity.CURRENT.StartActivity (Intent.CreateChooser (myIntent, "Email"));
                }));
            }

            // Refresh is offered only when the model names an update item and the current app is
            // not a subapp; it updates the current app by its id.
            if (this.model.getUpdateItem () != null && !AppModel.CurrentApp.IsSubapp)
            {
                ToolbarItems.Add (new ToolbarItem (ToolbarItemKind.REFRESH, () => {
                    ViewAction.updateAction (AppModel.CurrentApp.getID (), false, true);
                }));
            }

            // Search is wired only for searchable models. Both listener methods check
            // SearchViewWrapper for null, because it is only assigned here.
            if (model.isSearchable())
            {
                this.SearchViewWrapper = new SearchViewWrapper ();
                this.SearchViewWrapper.LastSearch = string.Empty;
                this.SearchViewWrapper.ListViewModel = model;
                // Search entry point. Null becomes empty, the text is lowercased with the current
                // culture and kept as LastSearch, and a ListSearch on the model then begins with
                // 500 when delay is true, 0 otherwise. For example "Abc" is searched as "abc".
                this.SearchViewWrapper.SearchAction = (s, delay) => {
                    s = s == null ? string.Empty : s.ToLower(CultureInfo.CurrentCulture);
                    this.SearchViewWrapper.LastSearch = s;

                    AppModel.log("kept: '" + this.SearchViewWrapper.LastSearch + "'");

                    // Unless the search reports itself invalidated, the adapter re-applies its
                    // latest sort to the new results and the result count is stored for
                    // ExpandCloseAction.
                    new ListSearch (model, s, false, (invalidated) => {
                        if (!invalidated)
                        {
                            this.adapter.sort(this.adapter.LatestSort);
                            this.SearchViewWrapper.LastSearchResultCount = this.adapter.Count;
                        }
                    }).begin (delay ? 500 : 0);
                };

                // Expanding shows the last query again without submitting it (second argument
                // false). Collapsing after a search that matched nothing resets the model, so the
                // list is not left empty once the search box is gone.
                this.SearchViewWrapper.ExpandCloseAction = (expanded) => {
                    if(expanded) {
                        this.SearchViewWrapper.SearchView.SetQuery(this.SearchViewWrapper.LastSearch, false);
                    } else {
                        if(this.SearchViewWrapper.LastSearchResultCount == 0) {
                            this.SearchViewWrapper.ListViewModel.reset (false);
                        }
                    }
                };

                this.SearchViewWrapper.SearchView = new CustomSearchview ();
                this.SearchViewWrapper.SearchView.ListView = this;
                // The search view starts collapsed to its icon.
                this.SearchViewWrapper.SearchView.Iconified = true;
                this.SearchViewWrapper.SearchView.Click += (sender, e) => {
                };
                this.SearchViewWrapper.SearchView.SetOnQueryTextListener(this);
            }
        }

        /// <summary>
        /// Typing alone does not search. A search runs only when the text goes from non-empty to
        /// empty, which restores the unfiltered results: "ab" to "" searches for the empty string,
        /// while "" to "a" only updates previousQueryText. Null text is ignored and leaves
        /// previousQueryText as it was.
        /// </summary>
        public bool OnQueryTextChange (string searchString)
        {
            if(searchString != null) {
                if(this.previousQueryText.Length > 0 && searchString.Length == 0) {
                    if(this.SearchViewWrapper != null) {
                        this.SearchViewWrapper.SearchAction (searchString, false);
                    }
                }
                this.previousQueryText = searchString;
            }
            return true;
        }

        /// <summary>
        /// Submitting searches at once, without the delay. Returning true tells the SearchView the
        /// submit was handled, so it takes no default action.
        /// </summary>
        public bool OnQueryTextSubmit (string s)
        {
            if(this.SearchViewWrapper != null) {
                this.SearchViewWrapper.SearchAction (s, false);
            }
            return true;
        }

        /// <summary>
        /// Focuses the list, then checks whether the adapter count differs from the model's list
        /// count. If it does, notifyModelUpdated is called; if the counts match, the saved scroll
        /// position is restored. Position 0 is skipped because the list already starts there, and a
        /// position at or beyond the item count is ignored. With 20 items, for example, a saved 5
        /// scrolls position 5 to the top.
        /// </summary>
        public override void doRequestProperFocus ()
        {
            this.listView.RequestFocus ();

            int adapterItemCount = this.adapter.Count;
            int modelItemCount = this.model.getListItems().Count;
            if(adapterItemCount != modelItemCount)
            {
                this.model.notifyModelUpdated();
            }
            else if(this.ViewController != null && this.ViewController.ScrollPosition > 0 && this.ViewController.ScrollPosition < modelItemCount)
            {
                this.listView.SetSelection(this.ViewController.ScrollPosition);
            }
        }

        /// <summary>
        /// Releases the list, the adapter (free, then Dispose) and the header. The fields are
        /// nulled afterwards, so the view must not be used or freed again after this.
        /// </summary>
        public override void free ()
        {
            base.free ();

            listView.Dispose ();
            listView = null;

            adapter.free ();
            adapter.Dispose ();
            adapter = null;

            headerView.Dispose ();
            headerView = null;
        }
    }

    public class ApCellView : LinearLayout {

        private ContentModel model;


        public ApCellView (ContentModel model): base(MainActivity.CURRENT) {
            this.model = model;

            this.Orientation = model.isImageLeft () ? Orientation.Horizontal : Orientation.Vertical;
            this.SetGravity (GravityFlags.CenterVertical);
            this.SetMinimumHeight (GuiView.SixtyDip);

            // A row is clickable when it has an action or is an exportable calendar event; the
            // same test decides the arrow further down.
            if (this.model.hasAction()||model.isExportableKalendarEvent()) {
                this.Click += (object sender, System.EventArgs ea) => {

                  List<ActionTarget> actionList = model.getActionTargets();

                    // With several targets the user picks one. Each button shows the target's
                    // Label, or the raw Target when Label is null, and the chosen index maps
                    // straight back into actionList. Otherwise a single action takes precedence
                    // over the calendar export.
                    if (actionList.Count > 1)
                    {
                        string [] buttonTitles = new string[actionList.Count];
                        for (int i = 0; i < buttonTitles.Length; i++)
                        {
                            string label = actionList[i].Label == null ? actionList[i].Target : actionList[i].Label;
                            buttonTitles[i] = label;
                        }

                        SimpleDialog sd = new SimpleDialog();
                        sd.showDialog(model.getActionTargetPopupTitle(), buttonTitles, (index) => {
                            ViewAction.fire(actionList[index].Target, true);
                        });
                    }
                    else if(model.hasAction()) {
                        ViewAction.fire(model.getActionTarget(), true);
                    }
                    else if (model.isExportableKalendarEvent())
                    {
                        exportKalendarEvent(model);
                    }
                };
            }

            using (ImageView imageView = new ImageView (MainActivity.CURRENT)) {

                LinearLayout.LayoutParams imageParams = null;
                // Left image: a fixed 44 dip square, fitted inside, with the wider left margin on
                // tablets and 6 dip on the other sides.
                if (model.isImageLeft ())
                {
                    imageParams = new LinearLayout.LayoutParams (
                    ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                    int margin = ImageUtils.isTablet(this.Context) ? GuiView.WIDE_TEXT_MARGIN : GuiView.TEXT_MARGIN;
                    imageParams.SetMargins (margin, GuiView.SixDip, GuiView.SixDip, GuiView.SixDip);
                    imageParams.Height = GuiView.FortyFourDip;
                    imageParams.Width = GuiView.FortyFourDip;

                    imageView.SetScaleType (ImageView.ScaleType.FitCenter);

                    // Without image data the view is set Gone, so it takes no space, but it is
                    // still added below.
                    if (model.getImage () != null && model.getImage ().Length > 0) {
                        ImageInfo info = ImageUtils.getImage (model.getImage ());

                        using (Bitmap bmp = info.asBitmap (-1, null)) {

                            // Gallery items get the app's gallery header overlay drawn onto the
                            // image before display.
                            if (model.imageNeedsGalleryOverlay ()) {
                                ImageInfo overlayInfo = ImageUtils.getImage (AppModel.CurrentApp.getGalleryHeaderOverlay ());
                                using (Bitmap overlayBmp = overlayInfo.asBitmap (-1, null)) {
                                    using (Bitmap overlayed = ImageUtils.overlay (bmp, overlayBmp, 0)) {
                                        imageView.SetImageBitmap (overlayed);
                                    }
                                }
                            }
                            else
                            {
                                imageView.SetImageBitmap(bmp);
                            }
                        }
                    }
                    else {
                        imageView.Visibility = ViewStates.Gone;
                    }
                }
                else
                {
                    // Top image: fills the width with equal side margins and is centred inside its
                    // box.
                    int screenWidth = MainActivity.CURRENT.Resources.DisplayMetrics.WidthPixels;
                    imageParams = new LinearLayout.LayoutParams (
                    ViewGroup.LayoutParams.FillParent, ViewGroup.LayoutParams.WrapContent);
                    int margin = ImageUtils.isTablet(this.Context) ? GuiView.WIDE_TEXT_MARGIN : GuiView.TEXT_MARGIN;
                    imageParams.SetMargins (margin, GuiView.SixDip, margin, GuiView.SixDip);

                    //necessary because width of fillparent no work properly...
                    imageView.SetMinimumWidth (screenWidth);

                    if (model.getImage () != null && model.getImage ().Length > 0)
                    {
                        ImageInfo info = ImageUtils.getImage (model.getImage ());

                        using (Bitmap bmp = info.asBitmap (-1, null)) {

                            imageView.SetScaleType (ImageView.ScaleType.CenterInside);

                            // Wide images are requested again with screenWidth and Rgb565 when
                            // their width reaches MAGIC_IMAGE_STRETCH_BORDER and that border is
                            // below the screen width. With a 1080 px screen and a border of 600,
                            // an 800 px bitmap is requested again with 1080, while a 500 px one is
                            // shown as first decoded.
                            if(bmp.Width >= Setup.MAGIC_IMAGE_STRETCH_BORDER && Setup.MAGIC_IMAGE_STRETCH_BORDER < screenWidth)
                            {
                                using(Bitmap referenceBmp = info.asBitmap(screenWidth, Bitmap.Config.Rgb565))
                                {        
                                    if (model.imageNeedsGalleryOverlay())
                                    {
                                        ImageInfo overlayInfo = ImageUtils.getImage(AppModel.CurrentApp.getGalleryHeaderOverlay());
                                        using(Bitmap overlayBmp = overlayInfo.asBitmap(-1, null))
                                        {
                                            using (Bitmap overlayed = ImageUtils.overlay(referenceBmp, overlayBmp, 5))
                                            {
                                                imageView.SetImageBitmap(overlayed);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        imageView.SetImageBitmap(referenceBmp);
                                    }
                               }
                            }
                            else
                            {
                                if (model.imageNeedsGalleryOverlay())
                                {
                                    ImageInfo overlayInfo = ImageUtils.getImage(AppModel.CurrentApp.getGalleryHeaderOverlay());
                                    using(Bitmap overlayBmp = overlayInfo.asBitmap(-1, null))
                                    {
                                        using (Bitmap overlayed = ImageUtils.overlay(bmp, overlayBmp, 5))
                                        {
                                            imageView.SetImageBitmap(overlayed);
                                        }
                                    }
                                }
                                else
                                {
                                    imageView.SetImageBitmap(bmp);
                                }
                            }
                        }
                    }
                    else
                    {
                        imageView.Visibility = ViewStates.Gone;
                    }
                }




                // Every branch above sets imageParams, so AddView always gets layout params; they
                // are disposed right after being handed over.
                this.AddView (imageView, imageParams);
                imageParams.Dispose();
                imageParams = null;
            }

            // The text sits in a RelativeLayout so the arrow can be pinned to its right edge.
            // DuplicateParentStateEnabled on this layout, the text and the arrow makes them take
            // on the cell's pressed state.
            using (RelativeLayout textBackgroundLayout = new RelativeLayout (MainActivity.CURRENT)) {
                textBackgroundLayout.DuplicateParentStateEnabled = true;
                textBackgroundLayout.SetGravity (GravityFlags.CenterVertical);
                int margin = ImageUtils.isTablet(this.Context) ? GuiView.WIDE_TEXT_MARGIN : GuiView.TEXT_MARGIN;
                textBackgroundLayout.SetPadding (margin, GuiView.SixDip, margin, GuiView.SixDip);

                using (var containerParams = new LinearLayout.LayoutParams (ViewGroup.LayoutParams.FillParent, 
                          ViewGroup.LayoutParams.WrapContent)) {
                    this.AddView (textBackgroundLayout, containerParams);
                }

                using (TextView textView = new TextView (MainActivity.CURRENT)) {
                    textView.DuplicateParentStateEnabled = true;                    
                    textView.Gravity = GravityFlags.CenterVertical;

                    // The state list is built from the model's foreground colour (black when none)
                    // and white, so the text colour follows the cell's state.
                    Color color = model.hasFgColor() ? model.getFgColor() : Color.Black;
                    using (ColorStateList stateList = ImageUtils.createColorStateList (color, Color.White)) {
                        textView.SetTextColor (stateList);
                    }
                    textView.SetTextSize (ComplexUnitType.Sp, FontUtils.getFontSizeContent ());

                    // Rows flagged transparent show whatever is behind them; the others get a
                    // state drawable built from white and the list's light blue.
                    if (model.transparentBackground ()) {
                        using (ColorDrawable transparentBackground = new ColorDrawable(Color.Transparent)) {
                            this.SetBackgroundDrawable (transparentBackground);
                        }

                    }
                    else {
                        using (var defaultBackground = ImageUtils.createStateDrawable(Color.White, new Color(GuiView.HoloLightBlue)))
                        {
                            this.SetBackgroundDrawable(defaultBackground);
                        }
                    }

                    // AndroidMarkup turns the model's content into formatted text and reports
                    // through HasLinks whether that text contains links.
                    AndroidMarkup markup = new AndroidMarkup ( model );
                    using (Java.Lang.ICharSequence text = markup.parse ( )) {
                        textView.TextFormatted = text;
                    }

                    if (model.isCenterAlignment ()) {
                        textView.Gravity |= GravityFlags.CenterHorizontal;
                    }
                    else if (model.isRightAlignment ()) {
                        textView.Gravity |= Android.Views.GravityFlags.Right;
                    }

                    // LinkMovementMethod makes the links in the text respond to taps; the app's
                    // link colour is applied only when one is configured.
                    if (markup.HasLinks) {
                        if (AppModel.CurrentApp.hasLinkColor ()) {
                            textView.SetLinkTextColor(AppModel.CurrentApp.getLinkColor());
                        }
                        textView.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;
                    }
                    using (RelativeLayout.LayoutParams textParams = new RelativeLayout.LayoutParams(
                               ViewGroup.LayoutParams.FillParent, ViewGroup.LayoutParams.WrapContent))
                    {
                        textParams.AddRule(LayoutRules.AlignParentTop);
                        textParams.AddRule(LayoutRules.AlignParentLeft);
                        textParams.AddRule(LayoutRules.CenterInParent);
                        textParams.LeftMargin = GuiView.ThreeDip;
                        // A ten dip right margin for rows with an action leaves room for the
                        // arrow; other rows get three dip.
                        textParams.RightMargin = model.hasAction() ? GuiView.TenDip : GuiView.ThreeDip;
                        textBackgroundLayout.AddView(textView, textParams);

                        if (model.hasAction() || model.isExportableKalendarEvent())
                        {
                            // The arrow is left out for rows whose image gets the gallery overlay.
                            if (!model.imageNeedsGalleryOverlay())
                            {
                                using (ImageView arrow = new ImageView(this.Context))
                                {
                                    arrow.SetImageResource(Resource.Drawable.arrow);
                                    arrow.DuplicateParentStateEnabled = true;
                                    arrow.SetPadding(ImageUtils.deviceUnits(4), ImageUtils.deviceUnits(2), 
                                        ImageUtils.deviceUnits(4), ImageUtils.deviceUnits(2));

                                    using (RelativeLayout.LayoutParams arrowParams = new RelativeLayout.LayoutParams(
                                               ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent))
                                    {
                                        arrowParams.AddRule(LayoutRules.AlignParentRight);
                                        arrowParams.AddRule(LayoutRules.CenterVertical);
                                        textBackgroundLayout.AddView(arrow, arrowParams);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks, then inserts the model's event into the calendar; cells and list rows that are
        /// calendar events use it.
        /// </summary>
        public static void exportKalendarEvent(PageItemModel model)
        {
            // Null event fields become empty strings. When a URL is present it is appended to the
            // text after three spaces, so text "Talk" and URL "x" give the description "Talk   x".
            SimpleDialog.showYesNoDialog(Strings.getString("calendarexport.confirm"), (yes) =>
            {
                if (yes)
                {
                    // Actions are disabled through ViewAction for 1000 before the calendar insert
                    // is started.
                    ViewAction.disableActionsFor(1000);
                    insertKalendarEvent(model.getEventBegin(), model.getEventEnd(),
                        model.getEventTitle() == null ? string.Empty : model.getEventTitle(),
                        (model.getEventText() == null ? string.Empty : model.getEventText()) + (model.getEventUrl() == null ? string.Empty : "   " + model.getEventUrl()),
                        model.getEventOrt() == null ? string.Empty : model.getEventOrt());
                }
            });
        }

        /// <summary>
        /// Starts the calendar insert with the event's fields (none of them null); the calendar
        /// export and IcsSupport use it.
        /// </summary>
        public static void insertKalendarEvent(long begin, long end, string title, string description, string location)
        {
            try
            {
                // Insert intent on the calendar events table. beginTime and endTime are the
                // calendar contract's begin and end extras, in milliseconds since the epoch.
                Intent intent = new Intent(Intent.ActionInsert)
                    .SetData(CalendarContract.Events.ContentUri)
                    .PutExtra("beginTime", begin)
                    .PutExtra("endTime", end)
                    .PutExtra("title", title)
                    .PutExtra("description", description)
                    .PutExtra("eventLocation", location);
                MainActivity.CURRENT.StartActivity(intent);
            }
            catch (System.Exception e)
            {
                AppModel.log("failed to launch addressbook intent. " + e.Message);
                shared_base.Toast.toast(e.Message, true);
            }
        }
    }
}
