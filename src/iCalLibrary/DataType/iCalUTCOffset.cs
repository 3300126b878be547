/*
 * Stores a UTC offset as a sign, hours, minutes and seconds, parsed from forms such as "-0500" or
 * "+013000" and written back by ToString.
 */
namespace iCalLibrary.DataType
{
	public class iCalUTCOffset : iCalDataType
	{
		public bool IsMinus;
		public int Hour;
		public int Minute;
		public int Second;

		public iCalUTCOffset()
		{
		}

		public iCalUTCOffset(string str)
		{
			// Strings shorter than four characters leave all fields zero. After the sign, two
			// digits give hours, the next two give minutes, and any rest is seconds; "+0530" gives
			// 5, 30 and 0.
			if (str.Length < 4)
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

			Hour = int.Parse(str.Substring(0, 2));
			str = str.Substring(2);
			Minute = int.Parse(str.Substring(0, 2));
			str = str.Substring(2);

			if (str.Length > 0)
			{
				Second = int.Parse(str);
			}
		}

		public override object Clone()
		{
			var ret = (iCalUTCOffset)base.Clone();
			ret.IsMinus = IsMinus;
			ret.Hour = Hour;
			ret.Minute = Minute;
			ret.Second = Second;
			return ret;
		}

		/// <summary>
		/// Always writes the sign and the seconds, as in "+090000", which the string constructor reads.
		/// </summary>
		public override string ToString()
		{
			string ret = string.Empty;

			if (IsMinus)
			{
				ret += "-";
			}
			else
			{
				ret += "+";
			}

			ret += Hour.ToString("00") + Minute.ToString("00") + Second.ToString("00");

			return ret;
		}
	}
}
