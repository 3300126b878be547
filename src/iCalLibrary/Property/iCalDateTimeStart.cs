using System;
using iCalLibrary.Component;
using iCalLibrary.Parameter;

namespace iCalLibrary.Property
{
	/// <summary>
	/// DTSTART: a DATE or DATE-TIME, with the TZID parameter when the time is local to a
	/// VTIMEZONE. DTEND, DUE and each RDATE value are read the same way.
	/// </summary>
	public class iCalDateTimeStart : iCalProperty
	{
		public static string RepName = "dtstart";

		public DataType.iCalDateTime Value;
		public string TimeZoneId;

		public iCalDateTimeStart(iCalComponent component)
			: base(component)
		{
		}

		public iCalDateTimeStart(iCalLineContent content, iCalComponent component)
			: this(content, content.Value, component)
		{
		}

		/// <summary>
		/// value is the one date of the line to read, for lines such as RDATE that list several.
		/// </summary>
		public iCalDateTimeStart(iCalLineContent content, string value, iCalComponent component)
			: base(content, component)
		{
			Value = new DataType.iCalDateTime(value);

			if (content.Params.ContainsKey(iCalTimeZoneIdentifierParameter.RepName))
			{
				TimeZoneId = content.Params[iCalTimeZoneIdentifierParameter.RepName].Value();
			}
		}

		/// <summary>
		/// The value in UTC. A TZID goes through the calendar's VTIMEZONE of that name. A floating
		/// time, or a TZID the calendar has no VTIMEZONE for, is read in tzInfo, or taken as UTC
		/// when tzInfo is null. A date comes back as it is.
		/// </summary>
		public DataType.iCalDateTime ToUTC(TimeZoneInfo tzInfo)
		{
			for (iCalComponent c = Component; TimeZoneId != null && c != null; c = c.Parent)
			{
				var zone = c is iCalendar ? ((iCalendar)c).FindTimeZone(TimeZoneId) : null;
				if (zone != null)
				{
					return zone.ToUTC(Value);
				}
			}

			var ret = (DataType.iCalDateTime)Value.Clone();
			if (ret.Time == null || ret.Time.IsUTC)
			{
				return ret;
			}
			if (tzInfo != null)
			{
				ret = ret.Add(-tzInfo.GetUtcOffset(ret.toSystemTime()));
			}
			ret.Time.IsUTC = true;
			return ret;
		}

		public static bool operator <(iCalDateTimeStart dt1, iCalDateTimeStart dt2)
		{
			return dt1.Value < dt2.Value;
		}

		public static bool operator >(iCalDateTimeStart dt1, iCalDateTimeStart dt2)
		{
			return dt1.Value > dt2.Value;
		}
	}

	public class iCalDateTimeEnd : iCalDateTimeStart
	{
		public new static string RepName = "dtend";

		public iCalDateTimeEnd(iCalLineContent content, iCalComponent component)
			: base(content, component)
		{
		}
	}

	public class iCalDateTimeDue : iCalDateTimeStart
	{
		public new static string RepName = "due";

		public iCalDateTimeDue(iCalLineContent content, iCalComponent component)
			: base(content, component)
		{
		}
	}

	/// <summary>
	/// DURATION value, as in "PT1H30M", "P1D" or "-P1W".
	/// </summary>
	public class iCalDuration : iCalProperty
	{
		public static string RepName = "duration";

		public TimeSpan Value;

		public iCalDuration(iCalLineContent content, iCalComponent component)
			: base(content, component)
		{
			string digits = string.Empty;
			foreach (char c in content.Value)
			{
				if (char.IsDigit(c))
				{
					digits += c;
				}
				else if ("WDHMS".IndexOf(c) >= 0)
				{
					int n = int.Parse(digits);
					digits = string.Empty;
					Value += c == 'W' ? TimeSpan.FromDays(7 * n) : c == 'D' ? TimeSpan.FromDays(n)
						: c == 'H' ? TimeSpan.FromHours(n) : c == 'M' ? TimeSpan.FromMinutes(n) : TimeSpan.FromSeconds(n);
				}
			}
			if (content.Value.StartsWith("-"))
			{
				Value = -Value;
			}
		}
	}
}
