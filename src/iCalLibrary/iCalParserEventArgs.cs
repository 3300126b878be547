/*
 * Wraps one iCalLineContent in EventArgs so that it can be passed to event handlers.
 */
using System;

namespace iCalLibrary
{
	public class iCalParserEventArgs : EventArgs
	{
		public iCalLineContent Content;

		public iCalParserEventArgs(iCalLineContent content)
			: base()
		{
			Content = content;
		}
	}
}
