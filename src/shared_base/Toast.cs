using Android.Support.V4.App;
using Android.Support.V4.Content;
using dradavex.android;

namespace shared_base
{
    /// <summary>
    /// Static class to show a toast message. Currently expected to be called on the main thread
    /// but might run into the Android GUI thread issue.
    /// </summary>
    public class Toast
    {
        public static void toast(string message, bool errorType)
        {
            // A null message becomes an empty toast rather than being passed on as null.
            if (message == null)
            {
                message = string.Empty;
            }

            AppModel.log("toast: " + message);
            Android.Widget.Toast.MakeText(MainActivity.ApplicationInstance.ApplicationContext, message,
                                  errorType ? Android.Widget.ToastLength.Long : Android.Widget.ToastLength.Short).Show();
        }
    }
}
