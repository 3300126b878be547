/*
 * Keeps a list of the activities that are currently started, in the order they started. Each
 * activity is added when it starts and removed when it stops, and the other lifecycle callbacks
 * are empty virtual hooks. MainActivity registers one instance on its application and unregisters
 * it when it is destroyed.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using shared_base;

namespace dradavex.android
{
	public class ActivityLifecycleCallbacks : Java.Lang.Object, Application.IActivityLifecycleCallbacks
	{
		public ActivityLifecycleCallbacks ()
		{
			Activities = new LinkedList<Activity> ();
		}

		public LinkedList<Activity> Activities { get; private set; }

		public virtual void OnActivityCreated (Activity activity, Bundle savedInstanceState)
		{
		}

		public virtual void OnActivityDestroyed (Activity activity)
		{
		}

		public virtual void OnActivityPaused (Activity activity)
		{
		}

		public virtual void OnActivityResumed (Activity activity)
		{
		}

		public virtual void OnActivitySaveInstanceState (Activity activity, Bundle outState)
		{
		}

		public virtual void OnActivityStarted (Activity activity)
		{
			if (activity != null) {
				AppModel.log ("activity started: " + activity.GetType ().Name);
				Activities.AddLast (activity);	
			}
		}

		public virtual void OnActivityStopped (Activity activity)
		{
			// The activity is only removed if it was recorded, so a null or unknown activity is
			// ignored; Remove drops the first node that matches.
			if (Activities.Contains (activity)) {
				AppModel.log ("activity stopped: " + activity.GetType ().Name);
				Activities.Remove (activity);
			}
		}
	}
}
