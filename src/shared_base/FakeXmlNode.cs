namespace shared_base
{
	/// <summary>
	/// A node built in memory: tag, text and attributes given as key, value, key, value pairs
	/// (null for none). A given related node becomes its only child, so a page's node can be
	/// wrapped in a new view node (SpecialViewModel.asViewModel, MapModel).
	/// </summary>
	public class FakeXmlNode : XmlNode
	{
		public FakeXmlNode(string tagName, string text, string[] attributePairs, XmlNode related = null)
			: base(tagName, text)
		{
			if (attributePairs != null)
			{
				for (int i = 0; i < attributePairs.Length; i += 2)
				{
					putAttribute(attributePairs[i], attributePairs[i + 1]);
				}
			}
			if (related != null)
			{
				addChild(related);
			}
		}

		public void addChild(XmlNode child)
		{
			lock (sync)
			{
				children.Add(child);
			}
		}
	}
}
