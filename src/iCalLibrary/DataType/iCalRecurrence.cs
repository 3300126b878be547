using System;
using System.Collections.Generic;

namespace iCalLibrary.DataType
{
	/// <summary>
	/// RECUR value, as in "FREQ=YEARLY;BYMONTH=3;BYDAY=-1SU" or "FREQ=WEEKLY;COUNT=4".
	/// </summary>
	public class iCalRecurrence : iCalDataType
	{
		public enum FrequencyType
		{
			None,
			Secondly,
			Minutely,
			Hourly,
			Daily,
			Weekly,
			Monthly,
			Yearly,
		}

		public FrequencyType Freq;
		public int Interval = 1;
		/// <summary>
		/// 0 when there is no COUNT.
		/// </summary>
		public int Count;
		public iCalDateTime Until;
		public List<iCalDayOfWeek> ByDay = new List<iCalDayOfWeek>();
		public List<int> ByMonth = new List<int>();
		public List<int> ByMonthDay = new List<int>();
		public DayOfWeek WeekStart = DayOfWeek.Monday;

		/// <summary>
		/// Parts other than FREQ, INTERVAL, COUNT, UNTIL, BYDAY, BYMONTH, BYMONTHDAY and WKST are
		/// ignored. An INTERVAL below 1 counts as 1.
		/// </summary>
		public iCalRecurrence(string str)
			: base()
		{
			foreach (string part in str.Split(';'))
			{
				int n = part.IndexOf('=');
				if (n < 0)
				{
					continue;
				}
				string name = part.Substring(0, n).ToUpperInvariant();
				string val = part.Substring(n + 1);
				if (name == "FREQ")
				{
					Freq = (FrequencyType)Enum.Parse(typeof(FrequencyType), val, true);
				}
				else if (name == "INTERVAL")
				{
					Interval = Math.Max(1, int.Parse(val));
				}
				else if (name == "COUNT")
				{
					Count = int.Parse(val);
				}
				else if (name == "UNTIL")
				{
					Until = new iCalDateTime(val);
				}
				else if (name == "WKST")
				{
					WeekStart = new iCalDayOfWeek(val).DayOfWeek;
				}
				else
				{
					foreach (string item in val.Split(','))
					{
						if (name == "BYDAY")
						{
							ByDay.Add(new iCalDayOfWeek(item));
						}
						else if (name == "BYMONTH")
						{
							ByMonth.Add(int.Parse(item));
						}
						else if (name == "BYMONTHDAY")
						{
							ByMonthDay.Add(int.Parse(item));
						}
					}
				}
			}
		}
	}
}
