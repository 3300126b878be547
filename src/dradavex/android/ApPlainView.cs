using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using shared_base;

namespace dradavex.android
{
    public class ApPlainView : GuiView
    {
        private Android.Widget.Switch switchOnOff;
        private LinearLayout layout;
        private ModelUpdateListener updateListener;
        private ApScrollView apScrollView;
        /// <summary>
        /// These lists are filled by loadContent and emptied by
        /// disposePreviousActionElementReferences; they hold only the views from the latest build.
        /// </summary>
        private List<ApHeaderView> headerViews = new List<ApHeaderView>();
        private List<ApCellView> cellViews = new List<ApCellView>();

        public ApPlainView(ViewModel viewModel)
            : base(viewModel)
        {
            if (viewModel.hasPoint())
            {
                ToolbarItems.Add(new ToolbarItem(ToolbarItemKind.MAP, () => ViewAction.fire("nearthismap://" + viewModel.getID(), true)));
            }

            if (viewModel.ExtraEmailOption != null)
            {
                ToolbarItems.Add(new ToolbarItem(ToolbarItemKind.EMAIL, () =>
                {
                    // The single address becomes a one-element recipient array. Subject and body
                    // are added only when present, and the body is the content template filled in
                    // from this view model.
                    var email = new Android.Content.Intent(Android.Content.Intent.ActionSend);
                    email.SetType("plain/text");
                    email.PutExtra(Android.Content.Intent.ExtraEmail, new String[] { viewModel.ExtraEmailOption.Address});
                    if (viewModel.ExtraEmailOption.Subject != null)
                    {
                        email.PutExtra(Android.Content.Intent.ExtraSubject, viewModel.ExtraEmailOption.Subject);
                    }
                    if (viewModel.ExtraEmailOption.Content != null)
                    {
                        email.PutExtra(Android.Content.Intent.ExtraText, viewModel.ExtraEmailOption.applyTemplateToContent(viewModel));
                    }
                    MainActivity.CURRENT.StartActivity(Android.Content.Intent.CreateChooser(email, "Email"));
                }));
            }

            apScrollView = loadContent();
            setContent(apScrollView);

            updateListener = new ModelUpdateListener(() =>
            {
                // The new tree is built and shown before the old scroll view is disposed, so the
                // visible content is never a disposed view.
                var old = apScrollView;
                apScrollView = loadContent();
                setContent(apScrollView);
                if (old != null)
                {
                    old.Dispose();
                    old = null;
                }

            });
            // The listener stays registered until free() removes it.
            viewModel.addModelUpdateListener(updateListener);
        }

        public virtual ApScrollView loadContent()
        {
            // Disposes the views from the previous build and clears their lists before new ones
            // are created.
            disposePreviousActionElementReferences();

            layout = new LinearLayout(MainActivity.CURRENT);
            layout.Orientation = Android.Widget.Orientation.Vertical;

            var bodyScrollView = new ApScrollView(MainActivity.CURRENT);
            // Passing the controller here lets a rebuilt scroll view get it too; the
            // ViewController setter only updates the scroll view that exists at the time it is
            // called.
            bodyScrollView.ViewController = ViewController;

            bodyScrollView.Focusable = false;
            bodyScrollView.Clickable = false;

            bodyScrollView.FillViewport = true;
            bodyScrollView.OverScrollMode = OverScrollMode.Always;
            bodyScrollView.AddView(layout);

            int idx = 0;
            var viewModel = Model as ViewModel;
            foreach (var blockModel in viewModel.getBlocks())
            {
                // The first block's header gets no top offset and every later one gets 2 × TenDip,
                // which gives visual gaps between blocks.
                var headerView = new ApHeaderView(blockModel, (idx == 0) ? 0 : TenDip * 2);
                headerViews.Add(headerView);
                idx++;
                using (var layoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent))
                {
                    layout.AddView(headerView, layoutParams);
                    int cIdx = 0;
                    foreach (var contentModel in blockModel.getContents())
                    {
                        // The post-increment puts a 1-pixel separator before every content except
                        // the first in each block; three contents give two separators.
                        if (cIdx++ > 0)
                        {
                            using (var separator = new Android.Views.View(MainActivity.CURRENT))
                            {
                                separator.Focusable = false;
                                separator.Clickable = false;

                                using (var separatorParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, 1))
                                {
                                    layout.AddView(separator, separatorParams);
                                }
                            }
                        }

                        ApCellView apCellView;
                        if (contentModel.hasSwitch())
                        {
                            // The field is reassigned for each content that has a switch, so it
                            // refers only to the most recent one.
                            switchOnOff = new Android.Widget.Switch(MainActivity.CURRENT);
                            // This ID is needed by the text cell's LeftOf rule below, which keeps
                            // the text from running under the switch.
                            switchOnOff.Id = 123352482;
                            switchOnOff.SetBackgroundColor(Android.Graphics.Color.Transparent);
                            using (RelativeLayout aggregatedSwitchCell = new RelativeLayout(Context))
                            {
                                aggregatedSwitchCell.SetBackgroundColor(Android.Graphics.Color.White);

                                using (var switchParams = new RelativeLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.WrapContent, Android.Views.ViewGroup.LayoutParams.WrapContent))
                                {
                                    switchParams.AddRule(Android.Widget.LayoutRules.AlignParentRight);
                                    switchParams.AddRule(Android.Widget.LayoutRules.CenterInParent);
                                    aggregatedSwitchCell.AddView(switchOnOff, switchParams);
                                }


                                string switchText = string.Empty;
                                // Only geofencing toggles get a state and a handler. They read
                                // State.GeofencingEnabled at build time and write the new value
                                // back on every change. Any other switch content gets an empty
                                // label and no handler.
                                if (contentModel.hasGeofencingContentToggle())
                                {
                                    switchText = contentModel.getGeofencingContentToggleText();
                                    switchOnOff.Checked = State.GeofencingEnabled;
                                    switchOnOff.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs e) => { State.GeofencingEnabled = e.IsChecked; };
                                }


                                // The row shows a text cell built from a synthetic content node
                                // holding the switch text and a fixed foreground colour, not from
                                // the block's own content model.
                                ContentModel model = new ContentModel(new FakeXmlNode("content", switchText,
                                                                                  new string[2] { "foreground_color", "#4C566C" }), null);
                                apCellView = new ApCellView(model);
                                using (var apCellParams = new RelativeLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.WrapContent, Android.Views.ViewGroup.LayoutParams.WrapContent))
                                {
                                    apCellParams.AddRule(Android.Widget.LayoutRules.AlignParentLeft);
                                    apCellParams.AddRule(Android.Widget.LayoutRules.CenterInParent);
                                    apCellParams.AddRule(LayoutRules.LeftOf, switchOnOff.Id);
                                    aggregatedSwitchCell.AddView(apCellView, apCellParams);
                                }

                                using (var aggregatedSwitchCellParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent))
                                {
                                    aggregatedSwitchCellParams.RightMargin = SixDip;

                                    layout.AddView(aggregatedSwitchCell, aggregatedSwitchCellParams);
                                }
                            }
                        }
                        else
                        {
                            apCellView = new ApCellView(contentModel);
                            using (var cellLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent))
                            {
                                layout.AddView(apCellView, cellLayoutParams);
                            }
                        }
                        cellViews.Add(apCellView);
                    }
                }
            }

            if (viewModel.hasCopyright())
            {
                var copyrightModel = new ContentModel(new FakeXmlNode("content", viewModel.getCopyright(), new string[2] { "foreground_color", "#4C566C" }), null);
                copyrightModel.CopyrightModel = true;
                var apCellView = new ApCellView(copyrightModel);
                cellViews.Add(apCellView);
                using (var cellLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent))
                {
                    layout.AddView(apCellView, cellLayoutParams);
                }
            }

            return bodyScrollView;
        }

        public override GuiViewController ViewController
        {
            get
            {
                return base.ViewController;
            }
            set
            {
                // Also passes the controller to the current scroll view so both stay in step.
                base.ViewController = value;
                if (this.apScrollView != null)
                {
                    this.apScrollView.ViewController = value;
                }
            }
        }

        public override void doRequestProperFocus()
        {
            // Restores the stored scroll offset only when it is positive. Posting it with a 1 ms
            // delay runs it after the pending layout pass, when there is content to scroll to.
            if (apScrollView != null && ViewController != null && ViewController.ScrollPosition > 0)
            {
                apScrollView.PostDelayed(() => apScrollView.ScrollTo(0, ViewController.ScrollPosition), 1);
            }

            layout.RequestFocus();
        }

        private void disposePreviousActionElementReferences()
        {
            if (layout != null)
            {
                layout.Dispose();
                layout = null;
            }

            foreach (var apCellView in cellViews)
            {
                apCellView.Dispose();
            }
            cellViews.Clear();

            foreach (var apHeaderView in headerViews)
            {
                apHeaderView.Dispose();
            }
            headerViews.Clear();
        }

        public override void free()
        {
            // After the base class is freed, the listener is removed so no rebuild can run on this
            // view. Only then are the views disposed.
            base.free();

            if (updateListener != null)
            {
                Model.removeModelUpdateListener(updateListener);
                updateListener.free();
                updateListener = null;
            }


            disposePreviousActionElementReferences();

            if (apScrollView != null)
            {
                apScrollView.Dispose();
                apScrollView = null;
            }
        }
    }
}
