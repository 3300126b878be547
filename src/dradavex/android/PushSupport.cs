/*
 * Schedules an hourly wake-up alarm that drives push checks, and sets it again after a reboot.
 * registerFakePush sets a single inexact repeating alarm whose broadcast goes to AlarmReceiver;
 * PushSupport.initialize calls it with the current main activity, and PushBootReceiver calls it on
 * boot. On each alarm outside quiet hours, AlarmReceiver starts ApPushService as a wakeful
 * service.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Support.V4.Content;

namespace dradavex.android
{
	public class AndroidPush
	{
		public AndroidPush ()
		{}

		public static void registerFakePush(Context context)
		{
			try {
				using (AlarmManager alarmManager = (AlarmManager)context.GetSystemService (Context.AlarmService)) {
					using (Intent alarmIntent = new Intent (context, typeof(com.dradavex.ruegenapp.AlarmReceiver))) {
						// NoCreate returns an existing matching PendingIntent or null, so a
						// non-null result means the alarm is already set and no second one is
						// added.
						bool isRepeatedAlarm = PendingIntent.GetBroadcast(context, 0, alarmIntent, PendingIntentFlags.NoCreate) != null;
						if (!isRepeatedAlarm) { // only schedule one alarm, no duplicates
							Log.Debug("dradavex", "no repeated intent registered yet.");
							// The first firing comes one minute from now on the since-boot clock,
							// then roughly every 60 minutes; the wakeup type wakes the device for
							// it.
							using (PendingIntent pendingIntent = PendingIntent.GetBroadcast(context, 0, 
								alarmIntent, 0)) {
								// every hour
								alarmManager.SetInexactRepeating (AlarmType.ElapsedRealtimeWakeup, SystemClock.ElapsedRealtime () + 60*1000, 60*60*1000, pendingIntent);
							}
						} else {
							Log.Debug("dradavex", "repeated intent already registered.");
                        }
					}
				}
				Log.Debug("dradavex", "registerAlarm done");
			} catch (Java.Lang.Exception e) {
                // Java exceptions are logged with their stack; other exceptions are logged with
                // the message alone.
                Log.Error("dradavex", e, "registerAlarm fail");
			} catch (System.Exception) {
				Log.Error("dradavex", "registerAlarm fail");
			}
		}
	}

	public class PushSupport
	{
		public static void initialize ()
		{
			AndroidPush.registerFakePush (MainActivity.CURRENT);
		}
	}
}


namespace com.dradavex.ruegenapp
{
	/// <summary>
	/// Alarms are cleared by a reboot, so the boot-completed broadcast registers it again.
	/// </summary>
	[BroadcastReceiver]
	[IntentFilter(new[] { Android.Content.Intent.ActionBootCompleted })]
	public class PushBootReceiver : BroadcastReceiver
	{
		public PushBootReceiver() { }

		public override void OnReceive(Context context, Intent intent)
		{
			Log.Debug("dradavex", "on boot");
			global::dradavex.android.AndroidPush.registerFakePush(context);
		}
	}

	[BroadcastReceiver]
	public class AlarmReceiver : WakefulBroadcastReceiver
	{
		public AlarmReceiver() { }

		public override void OnReceive(Context context, Intent intent)
		{
			// Uses the device's local hour: at 21 or 7 the service starts, while at 22 or 6 the
			// method returns.
			using (var now = Java.Util.Calendar.GetInstance(Java.Util.Locale.Default)) {
				var hour = now.Get (Java.Util.CalendarField.HourOfDay);
				if (hour >= 22 || hour < 7) { // no push 22 o'clock until 7 o'clock
					return;
				}
			}
			Log.Debug("dradavex", "on alarm");
			using (Intent pushIntent = new Intent(context, typeof(ApPushService))) {
				// StartWakefulService holds a wake lock while handing the intent to the service,
				// so the device stays awake for it.
				WakefulBroadcastReceiver.StartWakefulService(context, pushIntent);
			}
		}
	}
}
