/*
 * Holds a calendar DATE as separate year, month and day. They come from a DateTime with its time
 * of day dropped, or from a strict "yyyyMMdd" parse, and convert back to that day's midnight.
 */
using System;
using System.Globalization;

namespace iCalLibrary.DataType
{
	/// <summary>
	/// DATE value "YYYYMMDD", as in "20240704".
	/// </summary>
	public class iCalDate : iCalDataType, SystemDateTimeConvertable
	{
		public int Year;
		public int Month;
		public int Day;

		public iCalDate(DateTime date)
			: base()
		{
			Year = date.Year;
			Month = date.Month;
			Day = date.Day;
		}

		/// <summary>
		/// Anything but a valid "YYYYMMDD" throws FormatException.
		/// </summary>
		public iCalDate(string str)
			: base()
		{
			DateTime date;
			// The exact format and the invariant culture make the parse independent of the device
			// locale; an impossible day such as "20240230" fails here.
			if (!DateTime.TryParseExact(str, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
			{
				throw new FormatException("Not a DATE value: " + str);
			}
			Year = date.Year;
			Month = date.Month;
			Day = date.Day;
		}

		public DateTime toSystemTime()
		{
			// The result has DateTimeKind.Unspecified.
			return new DateTime(Year, Month, Day);
		}
	}
}
