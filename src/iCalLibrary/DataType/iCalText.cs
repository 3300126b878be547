/*
 * Holds a text value unescaped from its written form and splits comma-separated lists of such
 * values. Equality compares the Text strings, and Equals, == and != agree with each other.
 */
using System;
using System.Collections.Generic;

namespace iCalLibrary.DataType
{
	public class iCalText : iCalDataType
	{
		public string Text;

		public iCalText()
			: base()
		{
		}

		/// <summary>
		/// Unescapes a text value. \\, \; and \, become the plain character, and \n or \N become a
		/// newline. Any other escaped character is dropped together with its backslash, and a lone
		/// backslash at the end is kept. Null gives an empty Text.
		/// </summary>
		public iCalText(string str)
			: base()
		{
			Text = string.Empty;
			if (str == null)
			{
				return;
			}

			for (int i = 0; i < str.Length; i++)
			{
				if (str[i] == '\\' && i + 1 < str.Length)
				{
					++i;
					if (str[i] == '\\')
					{
						Text += '\\';
					}
					else if (str[i] == ';')
					{
						Text += ';';
					}
					else if (str[i] == ',')
					{
						Text += ',';
					}
					else if (str[i] == 'N')
					{
						Text += '\n';
					}
					else if (str[i] == 'n')
					{
						Text += '\n';
					}
				}
				else
				{
					Text += str[i];
				}
			}
		}

		public override object Clone()
		{
			var ret = (iCalText)base.Clone();
			ret.Text = Text;
			return ret;
		}

		public override string ToString()
		{
			return Text;
		}

		/// <summary>
		/// Escape pairs are copied whole, so an escaped comma stays inside its item and is
		/// unescaped later by the iCalText constructor: "a\,b,c" gives "a,b" and "c". A trailing
		/// comma or empty input yields an empty last item, and str must not be null.
		/// </summary>
		public static List<iCalText> ParseMultipleTexts(string str)
		{
			string tmp = string.Empty;
			List<iCalText> texts = new List<iCalText>();

			for (int i = 0; i < str.Length; i++)
			{
				if (str[i] == '\\' && i + 1 < str.Length)
				{
					tmp += str[i];
					++i;
					tmp += str[i];
				}
				else if (str[i] == ',')
				{
					texts.Add(new iCalText(tmp));
					tmp = string.Empty;
				}
				else
				{
					tmp += str[i];
				}
			}
			texts.Add(new iCalText(tmp));

			return texts;
		}

		public override bool Equals(object obj)
		{

			iCalText text = obj as iCalText;
			// Casting to object avoids the overloaded == operator, which itself calls Equals.
			if ((object)text != null
				&& this.Text == text.Text)
			{
				return true;
			}

			return false;
		}

		public override int GetHashCode()
		{
			return Text == null ? 0 : Text.GetHashCode();
		}

		public static bool operator ==(iCalText text1, iCalText text2)
		{
			// Two nulls are equal, and a null left side against a non-null right side is not. A
			// non-null left side defers to Equals, which returns false for a null argument.
			if ((object)text1 == null)
			{
				if ((object)text2 == null)
				{
					return true;
				}
			}
			else if (text1.Equals(text2))
			{
				return true;
			}

			return false;
		}

		public static bool operator !=(iCalText text1, iCalText text2)
		{
			// Defined through == so the two operators never disagree.
			if (text1 == text2)
			{
				return false;
			}

			return true;
		}
	}
}
