using System;
using System.Globalization;

namespace iCalLibrary.DataType
{
	/// <summary>
	/// TIME part of a DATE-TIME, "HHMMSS" with a trailing "Z" when it is UTC.
	/// </summary>
	public class iCalTime : iCalDataType
	{
		public int Hour;
		public int Minute;
		public int Second;
		public bool IsUTC;

		/// <summary>
		/// Anything but a valid "HHMMSS" or "HHMMSSZ" throws FormatException.
		/// </summary>
		public iCalTime(string str)
			: base()
		{
			IsUTC = str.EndsWith("Z");
			DateTime time;
			if (!DateTime.TryParseExact(IsUTC ? str.Substring(0, str.Length - 1) : str, "HHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
			{
				throw new FormatException("Not a TIME value: " + str);
			}
			Hour = time.Hour;
			Minute = time.Minute;
			Second = time.Second;
		}
	}
}
