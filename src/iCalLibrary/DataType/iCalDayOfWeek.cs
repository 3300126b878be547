/*
 * Reads a weekday spec such as "-2MO" or "3fr" into a sign, an ordinal and a weekday. CompareTo
 * orders specs by signed ordinal and then by weekday. The two GetFirstDate overloads turn a spec
 * into a date. They count whole weeks from the first matching weekday of a month or year, or
 * backward from its last day when IsMinus is set.
 */
using System;
using System.Globalization;

namespace iCalLibrary.DataType
{
	public class iCalDayOfWeek : iCalDataType, IComparable<iCalDayOfWeek>
	{
		public bool IsMinus;
		public int NumOfWeek;
		public DayOfWeek DayOfWeek;

		public iCalDayOfWeek()
		{
		}

		public iCalDayOfWeek(string str)
			: base()
		{
			// Null or empty input leaves every field at its default: not minus, ordinal 0 and
			// DayOfWeek Sunday.
			if (str == null || str.Length == 0)
			{
				return;
			}

			if (str[0] == '-')
			{
				IsMinus = true;
				str = str.Substring(1);
			}
			else if (str[0] == '+')
			{
				IsMinus = false;
				str = str.Substring(1);
			}

			string num_str = string.Empty;
			// Only leading digits are collected; for "12TU", num_str becomes "12" and "TU" is left
			// for the day match below.
			for (int i = 0; i < str.Length; i++)
			{
				char c = str[i];
				if (char.IsDigit(c))
				{
					num_str += c;
				}
				else
				{
					break;
				}
			}

			if (num_str.Length == 0)
			{
				NumOfWeek = 0;
			}
			else
			{
				NumOfWeek = int.Parse(num_str);
			}

			str = str.Substring(num_str.Length);
			// Day codes match in any case; an unknown code leaves DayOfWeek at its default,
			// Sunday.
			str = str.ToLower();
			if (str == "su")
			{
				DayOfWeek = System.DayOfWeek.Sunday;
			}
			else if (str == "mo")
			{
				DayOfWeek = System.DayOfWeek.Monday;
			}
			else if (str == "tu")
			{
				DayOfWeek = System.DayOfWeek.Tuesday;
			}
			else if (str == "we")
			{
				DayOfWeek = System.DayOfWeek.Wednesday;
			}
			else if (str == "th")
			{
				DayOfWeek = System.DayOfWeek.Thursday;
			}
			else if (str == "fr")
			{
				DayOfWeek = System.DayOfWeek.Friday;
			}
			else if (str == "sa")
			{
				DayOfWeek = System.DayOfWeek.Saturday;
			}
		}

		public override object Clone()
		{
			var ret = (iCalDayOfWeek)base.Clone();
			ret.IsMinus = IsMinus;
			ret.NumOfWeek = NumOfWeek;
			ret.DayOfWeek = DayOfWeek;
			return ret;
		}

		public int CompareTo(iCalDayOfWeek other)
		{
			// Negative ordinals sort before 0 and positive ones: -1MO against 2TU gives -1 - 2 =
			// -3. Equal ordinals fall back to enum order, with Sunday first.
			int thisOrdinal = this.NumOfWeek;
			if (this.IsMinus)
			{
				thisOrdinal = -thisOrdinal;
			}
			int otherOrdinal = other.NumOfWeek;
			if (other.IsMinus)
			{
				otherOrdinal = -otherOrdinal;
			}
			int ret = thisOrdinal - otherOrdinal;
			if (ret == 0)
			{
				ret = (int)this.DayOfWeek - (int)other.DayOfWeek;
			}
			return ret;
		}

		public iCalDate GetFirstDate(int year, int month)
		{
			// An ordinal of 0 is treated as 1, the first matching weekday.
			int num_of_week = NumOfWeek;
			if (num_of_week == 0)
			{
				num_of_week = 1;
			}

			var cal = new GregorianCalendar();
			int dim = cal.GetDaysInMonth(year, month);
			DateTime first;
			if (IsMinus)
			{
				first = new DateTime(year, month, dim);
			}
			else
			{
				first = new DateTime(year, month, 1);
			}
			// Walks inward one day at a time from the first or last day, which takes at most six
			// steps.
			while (true)
			{
				if (first.DayOfWeek == DayOfWeek)
				{
					break;
				}
				if (IsMinus)
				{
					first = first.AddDays(-1);
				}
				else
				{
					first = first.AddDays(1);
				}
			}

			if (num_of_week == 1)
			{
				return new iCalDate(first);
			}

			DateTime date;
			if (IsMinus)
			{
				date = first.AddDays((num_of_week - 1) * (-7));
			}
			else
			{
				date = first.AddDays((num_of_week - 1) * 7);
			}

			// Whole-week jumps can leave the month. If the first Monday is the 6th, 5MO gives 6 +
			// 28 = 34, which in a 31-day month is the 3rd of the next month, so null is returned.
			if (first.Year == date.Year && first.Month == date.Month)
			{
				return new iCalDate(date);
			}

			return null;
		}

		/// <summary>
		/// Runs the same search over a whole year, from January 1 or, for a minus spec, from
		/// December 31; it returns null when the jump leaves the year.
		/// </summary>
		public iCalDate GetFirstDate(int year)
		{
			int num_of_week = NumOfWeek;
			if (num_of_week == 0)
			{
				num_of_week = 1;
			}

			var cal = new GregorianCalendar();
			int dim = cal.GetDaysInMonth(year, 12);
			DateTime first;
			if (IsMinus)
			{
				first = new DateTime(year, 12, dim);
			}
			else
			{
				first = new DateTime(year, 1, 1);
			}
			while (true)
			{
				if (first.DayOfWeek == DayOfWeek)
				{
					break;
				}
				if (IsMinus)
				{
					first = first.AddDays(-1);
				}
				else
				{
					first = first.AddDays(1);
				}
			}

			if (num_of_week == 1)
			{
				return new iCalDate(first);
			}

			DateTime date;
			if (IsMinus)
			{
				date = first.AddDays((num_of_week - 1) * (-7));
			}
			else
			{
				date = first.AddDays((num_of_week - 1) * 7);
			}

			if (first.Year == date.Year)
			{
				return new iCalDate(date);
			}

			return null;
		}
	}
}
