/*
 * Models the parameters of a calendar content line, each holding a list of values. Each subclass
 * gives its lowercase parameter name in a static RepName. Enumerated parameters also give a
 * keyword table whose indexes match their nested ValueType enum. GetValueType maps a keyword to
 * that index, and the factory picks the subclass by matching RepName.
 */
using System;
using System.Collections.Generic;

namespace iCalLibrary.Parameter
{
	public class iCalParameter
	{
          public string Name = string.Empty;
          /// <summary>
          /// Each subclass hides this with its own static RepName, so the value read depends on the
          /// class named in the expression; on iCalParameter itself it is empty. Name is a separate
          /// instance field.
          /// </summary>
          public static string RepName = string.Empty;
		public List<string> Values = new List<string>();

		public iCalParameter()
		{
		}

		/// <summary>
		/// Joins Values with commas and no spaces: an empty list gives an empty string, and "a" and
		/// "b" give "a,b".
		/// </summary>
		public string Value()
		{
			string str = string.Empty;

			bool isFirst = true;
			foreach (string val in Values)
			{
				if (isFirst)
				{
					isFirst = false;
				}
				else
				{
					str += ",";
				}
				str += val;
			}

			return str;
		}

		/// <summary>
		/// The base table has only the empty keyword at index 0, so GetValueType on a plain
		/// parameter always returns 0.
		/// </summary>
		public virtual string[] GetValueKeywords()
		{
			return new string[] { string.Empty };
		}

		/// <summary>
		/// The match is exact and case-sensitive against the lowercase keywords. With the
		/// participation-status table, "declined" gives 3, which is ValueType.Declined. An
		/// unmatched string also gives 0, which no ValueType enum here names.
		/// </summary>
		public int GetValueType(string str)
		{
			var keywords = GetValueKeywords();
			for (int i = 0; i < keywords.Length; ++i)
			{
				if (str == keywords[i])
				{
					return i;
				}
			}

			return 0;
		}
	}

	public class iCalAlternateTextRepresentation : iCalParameter
	{
		public new static string RepName = "altrep";
	}

	public class iCalCommonName : iCalParameter
	{
		public new static string RepName = "cn";
	}

	public class iCalCalendarUserType : iCalParameter
	{
		public new static string RepName = "cutype";
		/// <summary>
		/// Enum values are the indexes into GetValueKeywords, so the two lists must keep the same
		/// order.
		/// </summary>
		public enum ValueType
		{
			Individual = 1,
			Group = 2,
			Resource = 3,
			Room = 4,
			Unknown = 5,
		}

		public override string[] GetValueKeywords()
		{
			return new string[] {
				string.Empty, "individual", "group",
				"resource", "room", "unknown"
			};
		}
	}

	public class iCalDelegators : iCalParameter
	{
		public new static string RepName = "delegated-from";
	}

	public class iCalDelegatees : iCalParameter
	{
		public new static string RepName = "delegated-to";
	}

	public class iCalDirectoryEntryReference : iCalParameter
	{
		public new static string RepName = "dir";
	}

	public class iCalInlineEncoding : iCalParameter
	{
		public new static string RepName = "encoding";
		/// <summary>
		/// Bit8 stands for the keyword "8bit" at index 1, since an enum member cannot start with a
		/// digit.
		/// </summary>
		public enum ValueType
		{
			Bit8 = 1,
			Base64 = 2,
		}

		public override string[] GetValueKeywords()
		{
			return new string[] {
				string.Empty, "8bit", "base64"
			};
		}
	}

	public class iCalFormatType : iCalParameter
	{
		public new static string RepName = "fmttype";
	}

	public class iCalFreeBusyTimeType : iCalParameter
	{
		public new static string RepName = "fbtype";
		public enum ValueType
		{
			Free = 1,
			Busy = 2,
			BusyUnavailable = 3,
			BusyTentative = 4,
		}

		public override string[] GetValueKeywords()
		{
			return new string[] {
				string.Empty, "free", "busy",
				"busy-unavailable", "busy-tentative"
			};
		}
	}

	public class iCalLanguage : iCalParameter
	{
		public new static string RepName = "language";
	}

	public class iCalGroupOrListMember : iCalParameter
	{
		public new static string RepName = "member";
	}

	public class iCalParticipationStatus : iCalParameter
	{
		public new static string RepName = "partstat";
		public enum ValueType
		{
			NeedsAction = 1,
			Accepted = 2,
			Declined = 3,
			Tentative = 4,
			Delegated = 5,
			InProcess = 6,
		}

		public override string[] GetValueKeywords()
		{
			return new string[] {
				string.Empty, "needs-action", "accepted", "declined", "tentative", "delegated", "in-process"
			};
		}
	}

	public class iCalRecurrenceIdentifierRange : iCalParameter
	{
		public new static string RepName = "range";

		public enum ValueType
		{
			ThisAndFuture = 1,
		}

		public override string[] GetValueKeywords()
		{
			return new string[] {
				string.Empty, "thisandfuture"
			};
		}
	}

	public class iCalAlarmTriggerRelationship : iCalParameter
	{
		public new static string RepName = "related";
		public enum ValueType
		{
			Start = 1,
			End = 2,
		}

		public override string[] GetValueKeywords()
		{
			return new string[] {
				string.Empty, "start", "end"
			};
		}
	}

	public class iCalRelationshipType : iCalParameter
	{
		public new static string RepName = "reltype";
		public enum ValueType
		{
			Parent = 1,
			Child = 2,
			Sibling = 3,
		}

		public override string[] GetValueKeywords()
		{
			return new string[] {
				string.Empty, "parent", "child", "sibling"
			};
		}
	}

	public class iCalParticipationRole : iCalParameter
	{
		public new static string RepName = "role";
		public enum ValueType
		{
			Chair = 1,
			ReqParticipant = 2,
			OptParticipant = 3,
			NonParticipant = 4,
		}

		public override string[] GetValueKeywords()
		{
			return new string[] {
				string.Empty, "chair", "req-participant", "opt-participant", "non-participant"
			};
		}
	}

	public class iCalRSVPExpectation : iCalParameter
	{
		public new static string RepName = "rsvp";
		public enum ValueType
		{
			True = 1,
			False = 2,
		}

		public override string[] GetValueKeywords()
		{
			return new string[] {
				string.Empty, "true", "false"
			};
		}
	}

	public class iCalSentBy : iCalParameter
	{
		public new static string RepName = "sent-by";
	}

	public class iCalTimeZoneIdentifierParameter : iCalParameter
	{
		public new static string RepName = "tzid";
	}

	public class iCalValueDataType : iCalParameter
	{
		public new static string RepName = "value";
		/// <summary>
		/// Its fourteen members match keyword indexes 1 to 14, and the empty keyword at index 0 has
		/// no member.
		/// </summary>
		public enum ValueType
		{
			Binary = 1,
			Boolean = 2,
			CalAddress = 3,
			Date = 4,
			DateTime = 5,
			Duration = 6,
			Float = 7,
			Integer = 8,
			Period = 9,
			Recur = 10,
			Text = 11,
			Time = 12,
			URI = 13,
			UTCOffset = 14,
		}

		public override string[] GetValueKeywords()
		{
			return new string[] {
				string.Empty, "binary", "boolean", "cal-address", "date", "date-time",
				"duration", "float", "integer", "period", "recur", "text", "time", "uri", "utc-offset"
			};
		}
	}
}
