using System;
using System.Threading.Tasks;
using Android.Widget;

namespace Apjava
{
	/// <summary>
	/// Runs a load (e.g. decoding a tile's bitmap) off the UI thread for one image view. Loads
	/// belong to the task group current when they were asked for; NewTaskGroup starts a new group,
	/// and loads of older groups that have not started yet are dropped (their grid is gone).
	/// </summary>
	public class BackgroundLoading : IDisposable
	{
		private static int currentGroup = 0;

		public BackgroundLoading (ImageView imageView)
		{
			ImageView = imageView;
		}

		public ImageView ImageView { get; set; }

		public static void NewTaskGroup ()
		{
			currentGroup++;
		}

		public void Load (Java.Lang.IRunnable runnable)
		{
			int group = currentGroup;
			new Task (() => {
				if (group == currentGroup) {
					runnable.Run ();
				}
			}).Start ();
		}

		public void Dispose ()
		{
			ImageView = null;
		}
	}
}
