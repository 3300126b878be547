using System;
using System.Collections.Generic;
using iCalLibrary.Parameter;

namespace iCalLibrary
{
	/// <summary>
	/// One unfolded content line, NAME;PARAM=a,"b":VALUE. The name and parameter names are
	/// lower-cased so they match the RepName values; parameter values and Value stay as written
	/// (iCalText unescapes a text value).
	/// </summary>
	public class iCalLineContent
	{
		public string Name;
		public Dictionary<string, iCalParameter> Params = new Dictionary<string, iCalParameter>();
		public string Value;

		/// <summary>
		/// The name and parameters end at the first ':' outside double quotes; a line without one
		/// throws FormatException. Each parameter comes from iCalParameterFactory.
		/// </summary>
		public iCalLineContent(string line)
		{
			var parts = new List<string>();
			bool quoted = false;
			int begin = 0;
			for (int i = 0; i < line.Length && Value == null; i++)
			{
				if (line[i] == '"')
				{
					quoted = !quoted;
				}
				else if (!quoted && (line[i] == ';' || line[i] == ':'))
				{
					parts.Add(line.Substring(begin, i - begin));
					begin = i + 1;
					if (line[i] == ':')
					{
						Value = line.Substring(begin);
					}
				}
			}
			if (Value == null)
			{
				throw new FormatException("Not a content line: " + line);
			}

			Name = parts[0].ToLowerInvariant();
			var factory = new iCalParameterFactory();
			for (int i = 1; i < parts.Count; i++)
			{
				int n = parts[i].IndexOf('=');
				string name = (n < 0 ? parts[i] : parts[i].Substring(0, n)).ToLowerInvariant();
				var param = factory.Create(name);
				param.Name = name;
				if (n >= 0)
				{
					param.Values = SplitValues(parts[i].Substring(n + 1));
				}
				Params[name] = param;
			}
		}

		/// <summary>
		/// Splits a parameter value on ',' outside double quotes and drops the quotes.
		/// </summary>
		static List<string> SplitValues(string str)
		{
			var ret = new List<string>();
			string tmp = string.Empty;
			bool quoted = false;
			foreach (char c in str)
			{
				if (c == '"')
				{
					quoted = !quoted;
				}
				else if (c == ',' && !quoted)
				{
					ret.Add(tmp);
					tmp = string.Empty;
				}
				else
				{
					tmp += c;
				}
			}
			ret.Add(tmp);
			return ret;
		}
	}
}
