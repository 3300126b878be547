namespace iCalLibrary.DataType
{
	/// <summary>
	/// Base of all value types.
	/// </summary>
	public class iCalDataType
	{
		public iCalDataType()
		{
		}

		/// <summary>
		/// Memberwise copy of the real type, so a subclass can cast base.Clone() to itself.
		/// </summary>
		public virtual object Clone()
		{
			return this.MemberwiseClone();
		}
	}
}
