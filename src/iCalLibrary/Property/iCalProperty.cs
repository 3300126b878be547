/*
 * Provides the base for calendar properties, which keep their owning component and the content
 * line they came from. It also defines the text-valued calscale, method, prodid and version
 * properties. The base Clone makes a shallow memberwise copy, so Component and Content are shared
 * with the original. Each subclass override then replaces its iCalText Value with a cloned one.
 */
using System;
using iCalLibrary.Component;

namespace iCalLibrary.Property
{
	public class iCalProperty
	{
		public iCalComponent Component;

		/// <summary>
		/// Content stays null for properties built from a component alone, so code reading it must
		/// allow for null.
		/// </summary>
		public iCalLineContent Content;

		public iCalProperty()
		{
			Content = null;
			Component = null;
		}

		public iCalProperty(iCalComponent component)
		{
			Component = component;
			Content = null;
		}

		public iCalProperty(iCalLineContent content, iCalComponent component)
		{
			Content = content;
			Component = component;
		}

		/// <summary>
		/// Overrides call this first and cast the result to their own type; MemberwiseClone keeps
		/// the runtime type, so the cast succeeds.
		/// </summary>
		public virtual Object Clone()
		{
			return this.MemberwiseClone();
		}
	}

	public class iCalScale : iCalProperty
	{
		public static string RepName = "calscale";

		public DataType.iCalText Value;

		public iCalScale(iCalComponent component)
			: base(component)
		{
		}

		public iCalScale(iCalLineContent content, iCalComponent component)
			: base(content, component)
		{
			Value = new DataType.iCalText(content.Value);
		}

		public override object Clone()
		{
			var ret = (iCalScale)base.Clone();
			// Value is null when the component-only constructor was used.
			if (this.Value != null)
			{
				ret.Value = (DataType.iCalText)this.Value.Clone();
			}

			return ret;
		}
	}

	public class iCalMethod : iCalProperty
	{
		public static string RepName = "method";

		public DataType.iCalText Value;

		public iCalMethod(iCalComponent component)
			: base(component)
		{
		}

		public iCalMethod(iCalLineContent content, iCalComponent component)
			: base(content, component)
		{
			Value = new DataType.iCalText(content.Value);
		}

		public override object Clone()
		{
			var ret = (iCalMethod)base.Clone();
			if (this.Value != null)
			{
				ret.Value = (DataType.iCalText)this.Value.Clone();
			}

			return ret;
		}
	}

	public class iCalProductIdentifier : iCalProperty
	{
		public new static string RepName = "prodid";

		public DataType.iCalText Value;

		public iCalProductIdentifier(iCalComponent component)
			: base(component)
		{
		}

		public iCalProductIdentifier(iCalLineContent content, iCalComponent component)
			: base(content, component)
		{
			Value = new DataType.iCalText(content.Value);
		}

		public override object Clone()
		{
			var ret = (iCalProductIdentifier)base.Clone();
			if (this.Value != null)
			{
				ret.Value = (DataType.iCalText)this.Value.Clone();
			}

			return ret;
		}
	}

	public class iCalVersion : iCalProperty
	{
		public new static string RepName = "version";

		public DataType.iCalText Value;

		public iCalVersion(iCalComponent component)
			: base(component)
		{
		}

		public iCalVersion(iCalLineContent content, iCalComponent component)
			: base(content, component)
		{
			Value = new DataType.iCalText(content.Value);
		}

		public override object Clone()
		{
			var ret = (iCalVersion)base.Clone();
			if (this.Value != null)
			{
				ret.Value = (DataType.iCalText)this.Value.Clone();
			}

			return ret;
		}
	}
}
