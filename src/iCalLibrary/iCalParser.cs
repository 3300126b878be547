using System;
using System.IO;
using iCalLibrary.Component;
using iCalLibrary.Property;

namespace iCalLibrary
{
	/// <summary>
	/// Reads iCalendar text into an iCalendarCollection. Lines are unfolded, each content line is
	/// raised through LineParsed, BEGIN and END nest the components, and every other line goes to
	/// the open component's Set...Property function.
	/// </summary>
	public class iCalParser
	{
		/// <summary>
		/// Raised for every content line before it is applied.
		/// </summary>
		public event EventHandler<iCalParserEventArgs> LineParsed;

		public iCalParser()
		{
		}

		public iCalendarCollection Parse(string text)
		{
			return Parse(new StringReader(text));
		}

		/// <summary>
		/// A line that starts with a space or a tab continues the line before it, less that one
		/// character. Empty lines are skipped; a bad line or value throws FormatException.
		/// </summary>
		public iCalendarCollection Parse(TextReader reader)
		{
			var root = new iCalendarCollection();
			iCalComponent current = root;
			string unfolded = null;
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				if (unfolded != null && line.Length > 0 && (line[0] == ' ' || line[0] == '\t'))
				{
					unfolded += line.Substring(1);
					continue;
				}
				if (unfolded != null)
				{
					current = Apply(current, unfolded);
				}
				unfolded = line;
			}
			if (unfolded != null)
			{
				Apply(current, unfolded);
			}
			return root;
		}

		iCalComponent Apply(iCalComponent current, string line)
		{
			if (line.Length == 0)
			{
				return current;
			}
			var content = new iCalLineContent(line);
			if (LineParsed != null)
			{
				LineParsed(this, new iCalParserEventArgs(content));
			}

			if (content.Name == "begin")
			{
				var child = Create(content.Value.ToLowerInvariant());
				child.Parent = current;
				return child;
			}
			if (content.Name == "end")
			{
				// A component reaches its parent whole, once all its lines are read.
				if (current.Parent == null)
				{
					throw new FormatException("END without BEGIN: " + line);
				}
				current.Parent.AddChild(current);
				return current.Parent;
			}

			string name = content.Name;
			if (name == iCalTimeZoneIdentifierProperty.RepName) current.SetTimeZoneIdentifierProperty(content);
			else if (name == iCalTimeZoneOffsetTo.RepName) current.SetTimeZoneOffsetToProperty(content);
			else if (name == iCalDateTimeStart.RepName) current.SetDateTimeStartProperty(content);
			else if (name == iCalDateTimeEnd.RepName) current.SetDateTimeEndProperty(content);
			else if (name == iCalDateTimeDue.RepName) current.SetDueProperty(content);
			else if (name == iCalDuration.RepName) current.SetDurationProperty(content);
			else if (name == iCalRecurrenceRule.RepName) current.SetRecurrenceRuleProperty(content);
			else if (name == "rdate") current.SetRecurrenceDateProperty(content);
			else if (name == iCalSummary.RepName) current.SetSummaryProperty(content);
			else if (name == iCalDescription.RepName) current.SetDescriptionProperty(content);
			else if (name == iCalLocation.RepName) current.SetLocationProperty(content);
			return current;
		}

		/// <summary>
		/// Any other component, such as VALARM or an X- one, is a plain iCalComponent, which its
		/// parent drops.
		/// </summary>
		static iCalComponent Create(string name)
		{
			if (name == iCalendar.RepName) return new iCalendar();
			if (name == iCalEvent.RepName) return new iCalEvent();
			if (name == iCalToDo.RepName) return new iCalToDo();
			if (name == iCalJournal.RepName) return new iCalJournal();
			if (name == iCalFreeBusy.RepName) return new iCalFreeBusy();
			if (name == iCalTimeZone.RepName) return new iCalTimeZone();
			if (name == "standard") return new iCalTimeZoneElement(iCalTimeZone.ZoneType.Standard);
			if (name == "daylight") return new iCalTimeZoneElement(iCalTimeZone.ZoneType.DayLight);
			return new iCalComponent();
		}
	}
}
