/*
 * Builds a search form: a header, a category picker, an optional search term, a distance slider
 * and a start button, all stacked in a scrolling column. The constructor creates every widget and
 * wires its handler. The picker's handler keeps the chosen category in selectedItem. The text
 * handler turns the slider on or off, and the slider's handler rewrites its label. When the button
 * is tapped, it reads the category, the slider value and the search text and passes them to a new
 * ViewSearch. The distance row is left out of the layout when the model's findNonPosition returns
 * true.
 */
using System;
using Android.Content;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using shared_base;

namespace dradavex.android
{
    public class ApNearmeView : GuiView
    {
        private LinearLayout linearLayout;
        private Spinner categorySpinner;
        private EditText searchInput;
        private SeekBar seekBar;
        private TextView seekBarLabel;
        private Button button;
        /// <summary>
        /// Holds the category text exactly as shown in the picker; it starts as the "any category"
        /// label at index 0, and that label is passed on as the category when nothing else is
        /// picked.
        /// </summary>
        private string selectedItem = string.Empty;

        public ApNearmeView(SpecialViewModel model)
            : base(model)
        {

            linearLayout = new LinearLayout(Context);
            linearLayout.Orientation = Orientation.Vertical;
            linearLayout.SetPadding(TenDip, TenDip, TenDip, TenDip);

            var headerView = new ApHeaderView(model, 0);

            var headerParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            linearLayout.AddView(headerView, headerParams);
            // A non-empty "toplist" attribute is split on commas, with no trimming of each entry,
            // so "a,b" gives ["a","b"]; an empty or missing attribute falls back to the app's top
            // categories.
            String toplistAttr = model.getNode().getAttribute("toplist", string.Empty).Trim();
            string[] topCategories = toplistAttr.Length == 0 ? shared_base.AppModel.CurrentApp.Categories.getTopCategories() : toplistAttr.Split(',');

            // Shifts the categories up one slot so index 0 holds the "any" label: ["a","b"]
            // becomes ["any-label","a","b"], and picker positions map directly onto this array.
            string[] original = new String[topCategories.Length + 1];
            original[0] = Strings.getString("search.category.any");
            topCategories.CopyTo(original, 1);

            selectedItem = original[0];

            categorySpinner = new Spinner(Context, Android.Widget.SpinnerMode.Dialog);
            // The adapter is typed on Java.Lang.String, so each C# string is wrapped before it is
            // handed over.
            Java.Lang.String[] sarray = new Java.Lang.String[original.Length];
            for (int i = 0; i < original.Length; i++)
            {
                sarray[i] = new Java.Lang.String(original[i]);
            }

            var adapter = new ArrayAdapter<Java.Lang.String>(Context, Android.Resource.Layout.SimpleSpinnerItem, sarray);
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            categorySpinner.Adapter = adapter;

            categorySpinner.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs>((object sender, AdapterView.ItemSelectedEventArgs e) =>
            {
                int index = e.Position;
                // A position outside the array leaves the previous selection in place.
                if (index >= 0 && index < original.Length)
                {
                    selectedItem = original[index];
                }
            });
            var categorySpinnerParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            categorySpinnerParams.Height = ImageUtils.getPreferredListItemHeight(MainActivity.CURRENT);
            linearLayout.AddView(categorySpinner, categorySpinnerParams);

            searchInput = new EditText(Context);
            searchInput.SetSingleLine(true);
            searchInput.Hint = Strings.getString("search.term") + " " + Strings.getString("search.term.optional");
            // The slider is usable only when the trimmed search text is non-empty and State has a
            // current location. Disabling it does not reset its progress, and the button reads the
            // progress either way.
            searchInput.AfterTextChanged += new EventHandler<AfterTextChangedEventArgs>((object sender, AfterTextChangedEventArgs e) =>
            {
                // This null check guards against the handler firing before seekBar has been
                // assigned.
                if (seekBar != null)
                {
                    seekBar.Enabled = searchInput.Text != null && searchInput.Text.Trim().Length > 0 && State.CurrentLocation != null;
                }
            });

            var searchInputParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            searchInputParams.Height = ImageUtils.getPreferredListItemHeight(MainActivity.CURRENT);
            linearLayout.AddView(searchInput, searchInputParams);

            seekBar = new SeekBar(Context);
            // The slider runs from 0 to the app's maximum search distance. The label treats 0 as
            // no distance limit, so starting at 0 means a search begins unlimited.
            seekBar.Max = AppModel.CurrentApp.getSearchMaxDistance();
            seekBar.Id = 123;
            seekBar.Enabled = false;
            seekBar.Progress = 0;
            seekBar.ProgressChanged += new EventHandler<SeekBar.ProgressChangedEventArgs>((object sender, SeekBar.ProgressChangedEventArgs e) =>
            {
                // The label is created after this handler is attached, so a progress change before
                // that point updates no text.
                if (seekBarLabel != null)
                {
                    if (seekBar.Progress <= 0)
                    {
                        seekBarLabel.Text = Strings.getString("search.nearmesearch") +
                            Environment.NewLine + Strings.getString("search.unlimited");
                    }
                    else
                    {
                        // Any positive value is shown through PointInSpace.getDistanceInfo; a
                        // progress of 500, for example, is passed as 500.0.
                        seekBarLabel.Text = Strings.getString("search.nearmesearch") +
                            Environment.NewLine + PointInSpace.getDistanceInfo((double)seekBar.Progress);
                    }
                }

            });

            seekBarLabel = new TextView(Context);
            // The IDs on the label and slider let the RelativeLayout rules below refer to them;
            // the slider's RightOf rule needs the label's ID.
            seekBarLabel.Id = 124;
            seekBarLabel.SetMaxLines(2);
            seekBarLabel.Text = Strings.getString("search.nearmesearch") +
                            Environment.NewLine + Strings.getString("search.unlimited");
            seekBarLabel.SetTextSize(ComplexUnitType.Sp, 14);
            seekBarLabel.SetTextColor(MainActivity.CURRENT.Resources.GetColor(Resource.Color.dark_gray));
            seekBarLabel.Gravity = GravityFlags.Center;

            var paint = new Android.Graphics.Paint();
            paint.SetTypeface(seekBarLabel.Typeface);
            paint.TextSize = seekBarLabel.TextSize;
            // Reserves enough width for the longer of the two strings, chosen by character count
            // and measured in pixels with the label's own typeface and size, so the slider's
            // position does not depend only on the label's first text.
            seekBarLabel.SetMinimumWidth((int)paint.MeasureText((Strings.getString("search.unlimited").Length > Strings.getString("search.nearmesearch").Length)
                    ? Strings.getString("search.unlimited") : Strings.getString("search.nearmesearch")));

            var layout = new RelativeLayout(Context);
            RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
            layoutParams.AddRule(LayoutRules.AlignParentLeft);
            layoutParams.AddRule(LayoutRules.CenterInParent);

            layout.AddView(seekBarLabel, layoutParams);
            layoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
            layoutParams.AddRule(LayoutRules.AlignParentRight);
            layoutParams.AddRule(LayoutRules.RightOf, seekBarLabel.Id);
            layoutParams.AddRule(LayoutRules.CenterInParent);

            layout.AddView(seekBar, layoutParams);


            // When findNonPosition is true, the distance row is never added. The slider still
            // exists at progress 0, so the button passes 0 (unlimited).
            if (!model.findNonPosition())
            {
                var layoutParams2 = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                layoutParams2.Height = shared_base.ImageUtils.getPreferredListItemHeight(MainActivity.CURRENT);
                linearLayout.AddView(layout, layoutParams2);
            }

            button = new Button(Context);
            button.Text = Strings.getString("search.begin");
            button.Click += new EventHandler((object sender, EventArgs e) =>
            {
                // Taps that arrive while actions are disabled are dropped. Each accepted tap calls
                // disableActionsFor(600), so a quick double tap starts only one search.
                if (ViewAction.ActionsDisabled)
                {
                    return;
                }
                ViewAction.disableActionsFor(600);
                new ViewSearch(model).begin(selectedItem, seekBar.Progress, searchInput.Text);
            });


            var buttonParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            buttonParams.Height = shared_base.ImageUtils.getPreferredListItemHeight(MainActivity.CURRENT);
            linearLayout.AddView(button, buttonParams);

            var scrollView = new ScrollView(Context);
            scrollView.Focusable = false;
            scrollView.Clickable = false;

            // FillViewport stretches the column to at least the screen height when it is shorter
            // than the viewport.
            scrollView.FillViewport = true;
            scrollView.OverScrollMode = OverScrollMode.Always;
            scrollView.AddView(linearLayout);
            setContent(scrollView);
        }

        public override void doRequestProperFocus()
        {
            // Focus goes to the column rather than to the text field.
            linearLayout.RequestFocus();
        }
    }
}
