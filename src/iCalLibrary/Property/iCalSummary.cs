using iCalLibrary.Component;

namespace iCalLibrary.Property
{
	/// <summary>
	/// SUMMARY: the title of an event or to do.
	/// </summary>
	public class iCalSummary : iCalProperty
	{
		public static string RepName = "summary";

		public DataType.iCalText Value;

		public iCalSummary(iCalLineContent content, iCalComponent component)
			: base(content, component)
		{
			Value = new DataType.iCalText(content.Value);
		}
	}

	/// <summary>
	/// RRULE: the recurrence rule of an event, to do or time zone element.
	/// </summary>
	public class iCalRecurrenceRule : iCalProperty
	{
		public static string RepName = "rrule";

		public DataType.iCalRecurrence Value;

		public iCalRecurrenceRule(iCalLineContent content, iCalComponent component)
			: base(content, component)
		{
			Value = new DataType.iCalRecurrence(content.Value);
		}
	}

	/// <summary>
	/// TZID property of a VTIMEZONE: the name DTSTART and DTEND refer to with their TZID parameter.
	/// </summary>
	public class iCalTimeZoneIdentifierProperty : iCalProperty
	{
		public static string RepName = "tzid";

		public DataType.iCalText Value;

		public iCalTimeZoneIdentifierProperty(iCalLineContent content, iCalComponent component)
			: base(content, component)
		{
			Value = new DataType.iCalText(content.Value);
		}
	}

	/// <summary>
	/// TZOFFSETTO: the UTC offset in force after an onset of a time zone element.
	/// </summary>
	public class iCalTimeZoneOffsetTo : iCalProperty
	{
		public static string RepName = "tzoffsetto";

		public DataType.iCalUTCOffset Value;

		public iCalTimeZoneOffsetTo(iCalLineContent content, iCalComponent component)
			: base(content, component)
		{
			Value = new DataType.iCalUTCOffset(content.Value);
		}
	}
}
