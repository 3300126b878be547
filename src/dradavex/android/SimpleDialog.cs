using System;
using Android.App;
using shared_base;

namespace dradavex.android
{
	/// <summary>
	/// Yes/no, choice-list and message dialogs on the current activity. They may be asked for from
	/// any thread: building and showing always runs on the UI thread, and so does dismiss, which
	/// therefore comes after a show asked for earlier.
	/// </summary>
	public class SimpleDialog
	{
		private AlertDialog dialog;

		public SimpleDialog ()
		{
		}

		public static SimpleDialog showYesNoDialog (string message, Action<bool> onAnswer)
		{
			SimpleDialog sd = new SimpleDialog ();
			sd.show ((b) => {
				b.SetMessage (message);
				b.SetPositiveButton (Strings.getString ("dialog.yes"), (sender, e) => onAnswer (true));
				b.SetNegativeButton (Strings.getString ("dialog.no"), (sender, e) => onAnswer (false));
			});
			return sd;
		}

		/// <summary>
		/// A list of choices; onChosen gets the index into items.
		/// </summary>
		public void showDialog (string title, string[] items, Action<int> onChosen)
		{
			show ((b) => {
				b.SetTitle (title);
				b.SetItems (items, (sender, e) => onChosen (e.Which));
			});
		}

		public void show (string message)
		{
			show ((b) => {
				b.SetMessage (message);
				b.SetPositiveButton (Strings.getString ("dialog.ok"), (sender, e) => {
				});
			});
		}

		public void dismiss ()
		{
			MainActivity.CURRENT.RunOnUiThread (() => {
				if (dialog != null) {
					dialog.Dismiss ();
				}
			});
		}

		private void show (Action<AlertDialog.Builder> setup)
		{
			MainActivity.CURRENT.RunOnUiThread (() => {
				AlertDialog.Builder b = new AlertDialog.Builder (MainActivity.CURRENT);
				setup (b);
				dialog = b.Show ();
			});
		}
	}
}
