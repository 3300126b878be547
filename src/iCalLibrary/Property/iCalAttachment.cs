/*
 * Defines properties that fill typed fields from a parsed content line's value and parameters.
 * Each constructor passes the line and the owning component to iCalProperty, reads the value and
 * looks up optional parameters in content.Params by the parameter classes' RepName keys. Each
 * Clone starts from the base memberwise copy and copies the fields again. iCalText values and the
 * category list get fresh copies, so a clone does not share them with the original.
 */
using System;
using System.Globalization;
using iCalLibrary.Component;
using iCalLibrary.Parameter;

namespace iCalLibrary.Property
{
	public class iCalAttachment : iCalProperty
	{
		public static string RepName = "attach";

		/// <summary>
		/// The constructor fills URI for a reference value and Binary for inline data, and IsURI
		/// tells which one it filled.
		/// </summary>
		public string URI;
		public bool IsURI = true;
		public string Binary;
		public iCalValueDataType.ValueType ValueType;
		public string Encoding;
		public string Format;

		public iCalAttachment(iCalComponent component)
			: base(component)
		{
		}

		public iCalAttachment(iCalLineContent content, iCalComponent component)
			: base(content, component)
		{
			// Either a value-type or an encoding parameter marks the value as inline; with
			// neither, the raw value is taken as a URI. An encoding parameter alone still counts
			// as inline, with ValueType left at its default 0.
			if (content.Params.ContainsKey(iCalValueDataType.RepName) ||
			    content.Params.ContainsKey(iCalInlineEncoding.RepName))
			{
				IsURI = false;

				Binary = content.Value;

				if (content.Params.ContainsKey(iCalValueDataType.RepName))
				{
					var param = content.Params[iCalValueDataType.RepName];
					// Maps the joined parameter text to its keyword index, so an unknown or
					// upper-case keyword gives 0, which no ValueType member names.
					ValueType = (iCalValueDataType.ValueType)param.GetValueType(param.Value());
				}

				if (content.Params.ContainsKey(iCalInlineEncoding.RepName))
				{
					var param = content.Params[iCalInlineEncoding.RepName];
					// Encoding keeps the raw joined text rather than a keyword index.
					Encoding = param.Value();
				}
			}
			else
			{
				IsURI = true;
				URI = content.Value;
			}

			// The format type is read for both URI and inline values.
			if (content.Params.ContainsKey(iCalFormatType.RepName))
			{
				var param = content.Params[iCalFormatType.RepName];
				Format = param.Value();
			}
		}

		public override object Clone()
		{
			var ret = (iCalAttachment)base.Clone();
			ret.IsURI = IsURI;
			ret.URI = URI;
			ret.Binary = Binary;
			ret.ValueType = ValueType;
			ret.Encoding = Encoding;
			ret.Format = Format;
			return ret;
		}
	}

	public class iCalCategories : iCalProperty
	{
		public static string RepName = "categories";

		public string Language;
		public System.Collections.Generic.List<DataType.iCalText> Values = new System.Collections.Generic.List<DataType.iCalText>();

		public iCalCategories(iCalComponent component)
			: base(component)
		{
		}

		public iCalCategories(iCalLineContent content, iCalComponent component)
			: base(content, component)
		{
			// Splits on unescaped commas only, so "a,b\,c" gives two categories, "a" and "b,c".
			Values = DataType.iCalText.ParseMultipleTexts(content.Value);

			if (content.Params.ContainsKey(iCalLanguage.RepName))
			{
				var param = content.Params[iCalLanguage.RepName];
				Language = param.Value();
			}
		}

		public override object Clone()
		{
			var ret = (iCalCategories)base.Clone();
			ret.Language = Language;
			// Builds a new list of cloned texts, because the memberwise copy alone would share one
			// list between the original and the clone.
			ret.Values = new System.Collections.Generic.List<DataType.iCalText>();
			foreach (var val in Values)
			{
				ret.Values.Add((DataType.iCalText)val.Clone());
			}

			return ret;
		}
	}

	public class iCalClassification : iCalProperty
	{
		public static string RepName = "class";

		public enum ValueType
		{
			Other,
			Public,
			Private,
			Confidential,
		}

		public ValueType Type;
		public DataType.iCalText Value;

		public iCalClassification(iCalComponent component)
			: base(component)
		{
		}

		public iCalClassification(iCalLineContent content, iCalComponent component)
			: base(content, component)
		{
			Value = new DataType.iCalText(content.Value);

			// Type is matched in any case, while Value keeps the text as written: "PUBLIC" gives
			// Public, and any other word gives Other.
			string val = content.Value.ToLowerInvariant();
			if (val == "public")
			{
				this.Type = ValueType.Public;
			}
			else if (val == "private")
			{
				this.Type = ValueType.Private;
			}
			else if (val == "confidential")
			{
				this.Type = ValueType.Confidential;
			}
			else
			{
				this.Type = ValueType.Other;
			}
		}

		public override object Clone()
		{
			var ret = (iCalClassification)base.Clone();
			ret.Type = Type;
			// Value is null when the component-only constructor was used, hence the check.
			if (Value != null)
			{
				ret.Value = (DataType.iCalText)Value.Clone();
			}

			return ret;
		}
	}

	public class iCalComment : iCalProperty
	{
		public static string RepName = "comment";

		public DataType.iCalText Value;
		public string Language;
		public string AltRep;

		public iCalComment(iCalComponent component)
			: base(component)
		{
		}

		public iCalComment(iCalLineContent content, iCalComponent component)
			: base(content, component)
		{
			Value = new DataType.iCalText(content.Value);

			// Language and AltRep stay null when their parameters are absent.
			if (content.Params.ContainsKey(iCalLanguage.RepName))
			{
				var param = content.Params[iCalLanguage.RepName];
				Language = param.Value();
			}

			if (content.Params.ContainsKey(iCalAlternateTextRepresentation.RepName))
			{
				var param = content.Params[iCalAlternateTextRepresentation.RepName];
				AltRep = param.Value();
			}
		}

		public override object Clone()
		{
			var ret = (iCalComment)base.Clone();
			if (this.Value != null)
			{
				ret.Value = (DataType.iCalText)this.Value.Clone();
			}

			ret.Language = Language;
			ret.AltRep = AltRep;
			return ret;
		}
	}

	public class iCalDescription : iCalProperty
	{
		public new static string RepName = "description";

		public DataType.iCalText Value;
		public string Language;
		public string AltRep;

		public iCalDescription(iCalComponent component)
			: base(component)
		{
		}

		public iCalDescription(iCalLineContent content, iCalComponent component)
			: base(content, component)
		{
			Value = new DataType.iCalText(content.Value);

			if (content.Params.ContainsKey(iCalLanguage.RepName))
			{
				var param = content.Params[iCalLanguage.RepName];
				Language = param.Value();
			}

			if (content.Params.ContainsKey(iCalAlternateTextRepresentation.RepName))
			{
				var param = content.Params[iCalAlternateTextRepresentation.RepName];
				AltRep = param.Value();
			}
		}

		public override object Clone()
		{
			var ret = (iCalDescription)base.Clone();
			if (this.Value != null)
			{
				ret.Value = (DataType.iCalText)this.Value.Clone();
			}

			ret.Language = Language;
			ret.AltRep = AltRep;
			return ret;
		}
	}

	public class iCalGeographicPosition : iCalProperty
	{
		public new static string RepName = "geo";

		public double Latitude;
		public double Longitude;

		public iCalGeographicPosition(iCalComponent component)
			: base(component)
		{
		}

		public iCalGeographicPosition(iCalLineContent content, iCalComponent component)
			: base(content, component)
		{
			string str = content.Value;
			// The value is two numbers split at the first semicolon, parsed with the invariant
			// culture so "37.5;-122.25" reads the same under any locale. With no semicolon, or one
			// in first place, the whole string goes to Latitude and Longitude stays 0.
			int n = str.IndexOf(";");
			if (n > 0)
			{
				Latitude = double.Parse(str.Substring(0, n), CultureInfo.InvariantCulture);
				Longitude = double.Parse(str.Substring(n + 1), CultureInfo.InvariantCulture);
			}
			else
			{
				Latitude = double.Parse(str, CultureInfo.InvariantCulture);
				Longitude = 0;
			}
		}

		public override object Clone()
		{
			var ret = (iCalGeographicPosition)base.Clone();
			ret.Latitude = Latitude;
			ret.Longitude = Longitude;
			return ret;
		}
	}

	public class iCalLocation : iCalProperty
	{
		public new static string RepName = "location";

		public DataType.iCalText Value;
		public string Language;
		public string AltRep;

		public iCalLocation(iCalComponent component)
			: base(component)
		{
		}

		public iCalLocation(iCalLineContent content, iCalComponent component)
			: base(content, component)
		{
			Value = new DataType.iCalText(content.Value);

			if (content.Params.ContainsKey(iCalLanguage.RepName))
			{
				var param = content.Params[iCalLanguage.RepName];
				Language = param.Value();
			}

			if (content.Params.ContainsKey(iCalAlternateTextRepresentation.RepName))
			{
				var param = content.Params[iCalAlternateTextRepresentation.RepName];
				AltRep = param.Value();
			}
		}

		public override object Clone()
		{
			var ret = (iCalLocation)base.Clone();
			if (this.Value != null)
			{
				ret.Value = (DataType.iCalText)this.Value.Clone();
			}

			ret.Language = Language;
			ret.AltRep = AltRep;
			return ret;
		}
	}
}
