using System;
using System.Collections.Generic;

using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Text;
using Android.Text.Style;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Preferences;
using Android.Net;
using Android.Webkit;

using Apjava;
using shared_base;

namespace dradavex.android
{
    public class AndroidMarkup
    {
        /// <summary>
        /// Set to true only when parse attaches a mail, phone or url span. Nothing here resets it,
        /// so it stays true across later parse calls on the same instance.
        /// </summary>
        public bool HasLinks { get; private set; }

        private ContentModel model;
        static private Dictionary<string, int> cr;

        public AndroidMarkup(ContentModel model)
        {
            this.model = model;
        }

        public Java.Lang.ICharSequence parse()
        {
            // Every span below indexes into this text, so markup Begin/End values must be offsets
            // within it.
            SpannableString spannableString = new SpannableString(this.model.getText());

            // The using block disposes only the managed wrapper once SetSpan has attached the
            // span. The spannable keeps the span on the Java side.
            using (MyMetricAffectingSpan fontSpan = new MyMetricAffectingSpan(FontUtils.contentFont()))
            {
                // ExclusiveExclusive spans do not grow when text is inserted at either edge.
                spannableString.SetSpan(fontSpan, 0, this.model.getText().Length, SpanTypes.ExclusiveExclusive);
            }

            if (this.model.CopyrightModel == true)
            {
                using (MyMetricAffectingSpan fontSpan = new MyMetricAffectingSpan(FontUtils.headerFont()))
                {
                    spannableString.SetSpan(fontSpan, 0, this.model.getText().Length, SpanTypes.ExclusiveExclusive);
                }

                using (AlignmentSpanStandard alignmentSpan = new AlignmentSpanStandard(Android.Text.Layout.Alignment.AlignCenter))
                {
                    spannableString.SetSpan(alignmentSpan, 0, this.model.getText().Length, SpanTypes.ExclusiveExclusive);
                }

                return spannableString;
            }

            // loop all markup
            using (Rect bounds = new Rect())
            {
                // The Paint is created lazily, only when an "lip" entry appears. The single Rect
                // is reused for every prefix measurement.
                Paint paint = null;
                foreach (Markup markup in this.model.getMarkup2())
                {
                    if (markup.Empty == true)
                        continue;

                    switch (markup.Tag)
                    {
                        // "b" and "bold" (and likewise "i" and "italic") produce identical spans.
                        // Tags without a case fall through the switch and add nothing.
                        case "b":
                            using (MyMetricAffectingSpan fontSpan = new MyMetricAffectingSpan(FontUtils.contentBoldFont()))
                            {
                                spannableString.SetSpan(fontSpan, markup.Begin, markup.End, SpanTypes.ExclusiveExclusive);
                            }
                            break;
                        case "bold":
                            using (MyMetricAffectingSpan fontSpan = new MyMetricAffectingSpan(FontUtils.contentBoldFont()))
                            {
                                spannableString.SetSpan(fontSpan, markup.Begin, markup.End, SpanTypes.ExclusiveExclusive);
                            }
                            break;
                        case "font":
                            // A font tag without a color attribute adds no span.
                            if (markup.Attributes != null && markup.Attributes.ContainsKey("color") == true)
                            {
                                string colorString = markup.Attributes["color"];
                                while (colorString.StartsWith("#") == true) colorString = colorString.Substring(1);
                                while (colorString.StartsWith("0x") == true) colorString = colorString.Substring(2);
                                // The hex digits are OR'ed with 0xFF000000, so the colour is
                                // always opaque. For example, "#336699" becomes "336699", then
                                // 0x336699, then 0xFF336699. Any alpha digits in an eight-digit
                                // value are overwritten with FF. Convert.ToInt32 throws on non-hex
                                // text, and that exception propagates out of parse.
                                Android.Graphics.Color color = new Android.Graphics.Color(unchecked((int)0xFF000000) | System.Convert.ToInt32(colorString, 16));
                                using (ForegroundColorSpan s = new ForegroundColorSpan(color))
                                    spannableString.SetSpan(s, markup.Begin, markup.End, SpanTypes.ExclusiveExclusive);
                            }
                            break;
                        case "i":
                            using (MyMetricAffectingSpan fontSpan = new MyMetricAffectingSpan(FontUtils.contentItalicFont()))
                            {
                                spannableString.SetSpan(fontSpan, markup.Begin, markup.End, SpanTypes.ExclusiveExclusive);
                            }
                            break;
                        case "italic":
                            using (MyMetricAffectingSpan fontSpan = new MyMetricAffectingSpan(FontUtils.contentItalicFont()))
                            {
                                spannableString.SetSpan(fontSpan, markup.Begin, markup.End, SpanTypes.ExclusiveExclusive);
                            }
                            break;
                        case "u":
                            using (UnderlineSpan s = new UnderlineSpan())
                            {
                                spannableString.SetSpan(s, markup.Begin, markup.End, SpanTypes.ExclusiveExclusive);
                            }
                            break;
                        case "lip":
                            if (paint == null)
                            {
                                paint = new Paint();
                            }
                            // The indexer throws KeyNotFoundException if the entry has no prefix
                            // attribute.
                            string prefix = markup.Attributes["prefix"];
                            // Measures the prefix with a default Paint, not the content font. The
                            // pixel width of the prefix becomes the unit for one indent level.
                            paint.GetTextBounds(prefix, 0, prefix.Length, bounds);
                            int indent = markup.getListItemIndent();
                            if (indent > 0)
                            {
                                int first = (indent - 1) * bounds.Width();
                                int follow = indent * bounds.Width();
                                using (LeadingMarginSpanStandard leadingSpan = new LeadingMarginSpanStandard(first, follow))
                                {
                                    spannableString.SetSpan(leadingSpan, markup.Begin, markup.End, SpanTypes.ExclusiveExclusive);
                                }
                            }
                            else
                            {
                                // An indent of zero or less puts the first line at the edge and
                                // wraps following lines one prefix width in.
                                int first = 0;
                                int follow = bounds.Width();
                                using (LeadingMarginSpanStandard leadingSpan = new LeadingMarginSpanStandard(first, follow))
                                {
                                    spannableString.SetSpan(leadingSpan, markup.Begin, markup.End, SpanTypes.ExclusiveExclusive);
                                }
                            }
                            break;
                        case "mail":
                            // When the model has an action, mail, phone and url markup get no span
                            // and HasLinks is left unchanged.
                            if (this.model.hasAction() == false)
                            {
                                this.HasLinks = true;
                                // The data attribute is required here; a missing key throws.
                                string mailUri = "email://" + markup.Attributes["data"];
                                MyUrlSpan mailSpan = new MyUrlSpan(mailUri, MyUrlSpanTypes.MAIL, null);
                                spannableString.SetSpan(mailSpan, markup.Begin, markup.End, SpanTypes.ExclusiveExclusive);
                            }
                            break;
                        case "phone":
                            if (this.model.hasAction() == false)
                            {
                                this.HasLinks = true;
                                string phoneUri = "tel://" + markup.Attributes["data"];
                                MyUrlSpan phoneSpan = new MyUrlSpan(phoneUri, MyUrlSpanTypes.PHONE, null);
                                spannableString.SetSpan(phoneSpan, markup.Begin, markup.End, SpanTypes.ExclusiveExclusive);
                            }
                            break;
                        case "url":
                            if (this.model.hasAction() == false)
                            {
                                this.HasLinks = true;
                                string linkUri = markup.Attributes["data"];
                                linkUri = "web://" + this.model.getParentBlockModel().getParentViewModel().getID() + "###" + linkUri;
                                // Only the web link span receives the content model; the mail and
                                // phone spans get null.
                                MyUrlSpan linkSpan = new MyUrlSpan(linkUri, MyUrlSpanTypes.LINK, model);
                                spannableString.SetSpan(linkSpan, markup.Begin, markup.End, SpanTypes.ExclusiveExclusive);
                            }
                            break;
                    }
                }
                // Releases the measuring Paint once all markup has been processed.
                if (paint != null)
                {
                    paint.Dispose();
                    paint = null;
                }
            }

            Java.Lang.ICharSequence ics = null;

            SpannableString headerText = null;
            // A null or empty header skips the header block, and the styled body is returned
            // alone.
            string header = this.model.getHeader();
            if (header != null && header.Length > 0)
            {
                // add the action hint
                string actionHint = this.model.getActionHint();
                if (actionHint != null && actionHint.Length > 0)
                {
                    // For example, the hint "tap" becomes " (tap)", with a leading space
                    // separating it from the header.
                    actionHint = " (" + actionHint + ")";
                }
                // the newline is needed to separate the header from the text that follows
                headerText = new SpannableString(header + (actionHint == null ? string.Empty : actionHint) + (spannableString.Length() > 0 ? System.Environment.NewLine : string.Empty));

                // set header style
                using (MyMetricAffectingSpan fontSpan = new MyMetricAffectingSpan(FontUtils.headerFont()))
                {
                    // The header font covers only the header characters, not the hint or the
                    // newline.
                    headerText.SetSpan(fontSpan, 0, header.Length, SpanTypes.ExclusiveExclusive);
                }

                if (actionHint != null)
                {
                    // set actionHint style
                    using (MyMetricAffectingSpan fontSpan = new MyMetricAffectingSpan(FontUtils.contentFont()))
                    {
                        // The hint goes back to the content font. With header "Info" and hint "
                        // (tap)", this range is 4 to 10.
                        headerText.SetSpan(fontSpan, header.Length, header.Length + actionHint.Length, SpanTypes.ExclusiveExclusive);
                    }
                }

                // Centre alignment is checked first and wins if both flags are set. AlignOpposite
                // right-aligns the header in left-to-right text.
                if (this.model.isHeaderCenterAlignment() == true)
                {
                    using (AlignmentSpanStandard alignmentSpan = new AlignmentSpanStandard(Android.Text.Layout.Alignment.AlignCenter))
                    {
                        headerText.SetSpan(alignmentSpan, 0, header.Length, SpanTypes.ExclusiveExclusive);
                    }
                }
                else if (this.model.isHeaderRightAlignment() == true)
                {
                    using (AlignmentSpanStandard alignmentSpan = new AlignmentSpanStandard(Android.Text.Layout.Alignment.AlignOpposite))
                    {
                        headerText.SetSpan(alignmentSpan, 0, header.Length, SpanTypes.ExclusiveExclusive);
                    }
                }

            }

            if (headerText != null)
            {
                // ConcatFormatted keeps the spans of both parts in the combined sequence. The two
                // source wrappers are disposed afterwards.
                ics = TextUtils.ConcatFormatted(headerText, spannableString);

                headerText.Dispose();
                headerText = null;
                spannableString.Dispose();
                spannableString = null;
            }
            else
            {
                // Without a header, the styled body itself is returned.
                ics = spannableString;
            }

            return ics;
        }
    }
}
