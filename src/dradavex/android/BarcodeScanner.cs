using System;
using Android.App;
using Android.Content;
using Android.OS;
using shared_base;
using ZXing.Mobile;

namespace dradavex.android
{
	/// <summary>
	/// Scans a code with the ZXing scanner and returns its text as the extra "viewid" (request
	/// 2235, see MainActivity.OnActivityResult); a cancelled scan returns Canceled.
	/// </summary>
	[Activity (Label = "", ExcludeFromRecents = true)]
	public class BarcodeScanner : Activity
	{
		protected override async void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			MobileBarcodeScanner.Initialize (Application);
			MobileBarcodeScanner scanner = new MobileBarcodeScanner ();
			scanner.TopText = Strings.getString ("scanner.top.text");
			scanner.BottomText = Strings.getString ("scanner.bottom.text");
			scanner.FlashButtonText = Strings.getString ("scanner.flash.text");
			scanner.CancelButtonText = Strings.getString ("scanner.cancel.text");
			ZXing.Result result = await scanner.Scan ();
			RunOnUiThread (() => {
				if (result != null && result.Text != null) {
					Intent data = new Intent ();
					data.PutExtra ("viewid", result.Text);
					SetResult (Result.Ok, data);
				} else {
					SetResult (Result.Canceled);
				}
				Finish ();
			});
		}
	}
}
