/*
 * Reads a page item's actions, colors, font and calendar event fields from attributes of its XML
 * node. Actions come from an unnumbered "action_target" plus numbered "action_target0",
 * "action_target1" and so on, each paired with a matching label attribute. getActionTargets builds
 * that list, and hasAction, hasExternalAction and getActionTarget all rely on it. The
 * rewriteAttributes override passes the node and its page model to State for action attribute
 * rewriting.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Android.Graphics;
using Android.Util;

namespace shared_base
{
	public abstract class PageItemModel : ConditionalModel
	{
		private static System.Globalization.NumberFormatInfo nfi;

		static PageItemModel ()
		{
			nfi = new System.Globalization.NumberFormatInfo ();
			nfi.NumberDecimalSeparator = ".";
		}

		public PageItemModel (XmlNode node, ConditionalModel containerModel = null)
			: base (node, containerModel)
		{
		}

		protected override void rewriteAttributes ()
		{
			State.rewriteActionAttributes (getNode (), getPageModel ());
		}

		public virtual bool hasAction ()
		{
			return node.hasNonEmptyAttribute ("action_target") || getActionTargets ().Count > 0;
		}

		public bool hasExternalAction ()
		{
			List<ActionTarget> atl = getActionTargets ();
			foreach (var item in atl) {
				// This covers rewritten URIs, too
				if (item.Target != null) {
					// A target counts as external when it starts with one of these schemes.
					if (item.Target.StartsWith ("email://") ||
						item.Target.StartsWith ("http://") ||
						item.Target.StartsWith ("https://") ||
						item.Target.StartsWith ("tel://") ||
						item.Target.StartsWith ("web://") ||
						item.Target.StartsWith ("vcard://")) {
						return true;
					}
				}
			}

			// Without an external scheme, more than one target still counts as external: two
			// in-app targets give true, one gives false.
			return atl.Count > 1;
		}

		public virtual string getActionTarget ()
		{
			// The unnumbered attribute wins; otherwise the first list entry is used, which is then
			// the "action_target0" entry.
			String target = node.getNonEmptyAttribute ("action_target");
			if (target == null) {
				List<ActionTarget> atl = getActionTargets ();
				if (atl.Count > 0)
					target = atl [0].Target;
			}
			return target;
		}

		public string getActionHint ()
		{
			string action_hint = node.getNonEmptyAttribute ("action_hint");
			if (action_hint == null) {
				return null;
			}
			// The prefix is stripped and the rest is split on commas, so the first two parts
			// become the PointInSpace arguments; fewer than two parts throws
			// IndexOutOfRangeException.
			if (action_hint.Contains ("showdistanceto:")) {
				action_hint = action_hint.Replace ("showdistanceto:", string.Empty);
				var loc = action_hint.Split (',');
				var pisLocation = new PointInSpace (loc [0], loc [1]);
				if (State.CurrentLocation == null) {
					// Without a current location the hint becomes an empty string, not null.
					action_hint = string.Empty;
				} else {
					action_hint = State.CurrentLocation.getDistanceInfo (pisLocation);
				}
			}
			return action_hint;
		}

		public List<ActionTarget> getActionTargets ()
		{
			List<ActionTarget> atl = new List<ActionTarget> ();

			// Pass -1 reads the unnumbered attributes, then 0 to 99 follow. A missing unnumbered
			// target is skipped, but the first missing numbered one ends the scan: with
			// "action_target0" and "action_target2" but no "action_target1", only entry 0 is read.
			for (int i = -1; i < 100; i++) {
				String target = node.getNonEmptyAttribute (i == -1 ? "action_target" : "action_target" + i);
				String label = node.getNonEmptyAttribute (i == -1 ? "action_target_label" : "action_target_label" + i);
				if (target == null) {
					if (i == -1)
						// Skip first pass
						continue;
					else
						// Found no more attributes
						break;
				}
				ActionTarget at = new ActionTarget ();
				at.Target = target;
				at.Label = label;
				atl.Add (at);
			}
			return atl;
		}

		public string getActionTargetPopupTitle ()
		{
			return node.getAttribute ("action_target_list_title", string.Empty);
		}

		public bool hasBgColor ()
		{
			return node.hasNonEmptyAttribute ("background_color");
		}

		public bool hasFgColor ()
		{
			return node.hasNonEmptyAttribute ("foreground_color");
		}

		public bool hasGridFgColor ()
		{
			return node.hasNonEmptyAttribute ("grid_foreground_color");
		}

		public Color getBgColor ()
		{
			return node.getColor ("background_color");
		}

		public Color getFgColor ()
		{
			return node.getColor ("foreground_color");
		}

		public Color getGridFgColor ()
		{
			return node.getColor ("grid_foreground_color");
		}

		public String getFont ()
		{
			return node.getNonEmptyAttribute ("custom_font");
		}

		public bool isExportableKalendarEvent ()
		{
			return node.hasNonEmptyAttribute ("event_begin") && node.hasNonEmptyAttribute ("event_title");
		}

		public long getEventBegin ()
		{
			// Gives -1 when absent; a non-numeric value throws FormatException.
			return node.hasNonEmptyAttribute ("event_begin") ? System.Convert.ToInt64 (node.getAttribute ("event_begin")) : -1;
		}

		public long getEventEnd ()
		{
			// Unlike getEventBegin, this also needs event_title to be present.
			if (!isExportableKalendarEvent ())
				return -1;
			// Without event_end the end is begin plus 3600000, so a begin of 1000 gives 3601000.
			return node.hasNonEmptyAttribute ("event_end") ? System.Convert.ToInt64 (node.getAttribute ("event_end")) : getEventBegin () + 3600000L;
		}

		public string getEventText ()
		{
			return node.getAttribute ("event_text");
		}

		public string getEventTitle ()
		{
			return node.getAttribute ("event_title");
		}

		public string getEventUrl ()
		{
			return node.getAttribute ("event_url");
		}

		public string getEventOrt ()
		{
			return node.getAttribute ("event_ort");
		}
	}
}
