/*
 * Declares an empty ListForm class in shared_base and imports the Android and app namespaces.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using shared_base;
using dradavex.android;
using shared_android_native;
using Android.Graphics;
using Android.Text;

namespace shared_base
{
    public class ListForm
    {
    }
}
