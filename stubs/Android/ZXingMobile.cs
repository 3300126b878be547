// Stands in for ZXing.Net.Mobile's Android part (ZXing.Mobile): the scanner returns the text the device is told.
using System.Threading.Tasks;
using Device;

namespace ZXing.Mobile
{
	public class Resource
	{
		public class Id { public static int contentFrame; }
		public class Layout
		{
			public static int zxingscanneractivitylayout;
			public static int zxingscannerfragmentlayout;
		}
	}
	public class MobileBarcodeScanner
	{
		public static void Initialize (Android.App.Application app) { }
		public MobileBarcodeScanner () { }
		public string TopText { get; set; }
		public string BottomText { get; set; }
		public string FlashButtonText { get; set; }
		public string CancelButtonText { get; set; }
		// Completes with the text the device scans, or null when the device backs out.
		public Task<ZXing.Result> Scan () { return World.Scan (); }
	}
}
