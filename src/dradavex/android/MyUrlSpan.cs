/*
 * A URL span whose click handling, for link, phone and mail types, passes the stored URL to
 * shared_base.ViewAction.fire with true. The base URLSpan click behaviour is not invoked.
 */
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Text.Method;
using Android.Content;
using Android.Net;

namespace dradavex.android
{
	public class MyUrlSpan : URLSpan
	{
		public MyUrlSpan(string url, MyUrlSpanTypes type, shared_base.ContentModel model = null) : base(url)
		{
			this.SpanType = type;
			this.Url = url;
		}

		public MyUrlSpanTypes SpanType { get; private set; }
		public string Url { get; private set; }

		public override void OnClick(View widget)
		{
			switch (this.SpanType)
			{
				case MyUrlSpanTypes.LINK:
					shared_base.ViewAction.fire(this.Url, true);
					break;
				case MyUrlSpanTypes.PHONE:
					shared_base.ViewAction.fire(this.Url, true);
					break;
				case MyUrlSpanTypes.MAIL:
					shared_base.ViewAction.fire(this.Url, true);
					break;
				// Any other SpanType value makes the click do nothing.
				default:
					break;
			}
		}
	}
}
