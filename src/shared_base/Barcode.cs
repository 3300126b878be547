/*
 * Starts the BarcodeScanner activity from MainActivity.CURRENT and waits for its result.
 */
namespace shared_base
{
    using Android.App;
    using Android.Content;

    using dradavex.android;

public class Barcode 
{
    public Barcode()
    {
    }

	public void go() {
		var scanner = new Intent();
		scanner.SetClass(MainActivity.CURRENT,typeof(BarcodeScanner));
		// The result arrives in that activity's OnActivityResult under request code 2235.
		MainActivity.CURRENT.StartActivityForResult(scanner,2235);
	}
}
}
