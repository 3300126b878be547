using System;

namespace iCalLibrary.DataType
{
	/// <summary>
	/// DATE or DATE-TIME value: "20240704" (Time is null), "20240704T190000" (floating, local to
	/// a TZID or to no zone) or "20240704T170000Z" (UTC).
	/// </summary>
	public class iCalDateTime : iCalDataType, SystemDateTimeConvertable
	{
		public iCalDate Date;
		public iCalTime Time;

		/// <summary>
		/// The empty value: it has no date and sorts before every other value.
		/// </summary>
		public iCalDateTime()
		{
		}

		public iCalDateTime(string str)
			: base()
		{
			int n = str.IndexOf('T');
			if (n < 0)
			{
				Date = new iCalDate(str);
			}
			else
			{
				Date = new iCalDate(str.Substring(0, n));
				Time = new iCalTime(str.Substring(n + 1));
			}
		}

		public override object Clone()
		{
			var ret = (iCalDateTime)base.Clone();
			if (Date != null)
			{
				ret.Date = (iCalDate)Date.Clone();
			}
			if (Time != null)
			{
				ret.Time = (iCalTime)Time.Clone();
			}
			return ret;
		}

		/// <summary>
		/// A date gives its midnight, a UTC time a DateTimeKind.Utc value, and the empty value
		/// DateTime.MinValue.
		/// </summary>
		public DateTime toSystemTime()
		{
			if (Date == null)
			{
				return DateTime.MinValue;
			}
			DateTime date = Date.toSystemTime();
			if (Time == null)
			{
				return date;
			}
			return new DateTime(date.Year, date.Month, date.Day, Time.Hour, Time.Minute, Time.Second,
				Time.IsUTC ? DateTimeKind.Utc : DateTimeKind.Unspecified);
		}

		/// <summary>
		/// A copy moved by span. A date stays a date and IsUTC stays as it was.
		/// </summary>
		public iCalDateTime Add(TimeSpan span)
		{
			var ret = (iCalDateTime)Clone();
			DateTime moved = toSystemTime().Add(span);
			ret.Date = new iCalDate(moved);
			if (ret.Time != null)
			{
				ret.Time.Hour = moved.Hour;
				ret.Time.Minute = moved.Minute;
				ret.Time.Second = moved.Second;
			}
			return ret;
		}

		/// <summary>
		/// Compares the written values; the zones they are in are not looked at.
		/// </summary>
		public static bool operator <(iCalDateTime dt1, iCalDateTime dt2)
		{
			return dt1.toSystemTime() < dt2.toSystemTime();
		}

		public static bool operator >(iCalDateTime dt1, iCalDateTime dt2)
		{
			return dt1.toSystemTime() > dt2.toSystemTime();
		}

		/// <summary>
		/// Local time less its UTC offset gives UTC: "+0900" takes nine hours off, "-0500" adds five.
		/// </summary>
		public static iCalDateTime operator -(iCalDateTime dt, iCalUTCOffset offset)
		{
			var span = new TimeSpan(offset.Hour, offset.Minute, offset.Second);
			return dt.Add(offset.IsMinus ? span : -span);
		}
	}
}
