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
		public MobileBarcodeScanner () { }
		public Task<ZXing.Result> Scan () { return World.Scan (); }
	}
}
