/*
 * Schedules and restores local alarms that each show a text notification when they fire.
 * applyNotificationsToSystem registers an RTC wakeup alarm for each future entry, with request
 * codes counting up from 0, and clearNotifications cancels any such alarms for codes 0 to 63.
 * After a reboot, AbfallBootReceiver starts AbfallBootService, which registers the alarms again
 * for each stored database file. AbfallAlarmReceiver turns the message of a fired alarm into a
 * notification with no tap action.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;
using static Android.Views.ViewGroup;
using Android.Graphics;
using Java.Lang;
using Android.Webkit;
using Com.Dlazaro66.Wheelindicatorview;
using Android.Telephony;
using Android.Media;
using Android.Provider;
using Java.IO;
using Android.Speech;
using Android.Hardware;
using Android.Support.V4.Content;
using Android.Support.V4.App;
using Android.Hardware.Usb;
using shared_base;

namespace dradavex.android
{
	public class AndroidAbfall
	{
		private Context context;

		public AndroidAbfall(Context context)
		{
			this.context = context;
		}

		public void clearNotifications()
		{
			using (AlarmManager am = (AlarmManager)context.GetSystemService(Context.AlarmService))
			{
				Type receiverClass = typeof(AbfallAlarmReceiver);
				// Alarms differ only by request code, so this scans the same 0 to 63 range as the
				// cap in applyNotificationsToSystem. NoCreate returns null when no PendingIntent
				// exists for a code, so nothing is created just to be cancelled.
				for (int i = 0; i < 64; i++)
				{
					using (Intent intent = new Intent(context, receiverClass))
					using (PendingIntent pi = PendingIntent.GetBroadcast(context, i, intent, PendingIntentFlags.NoCreate))
					{
						if (pi != null)
						{
							using (PendingIntent toCancel = PendingIntent.GetBroadcast(context, i, intent, 0))
							{
								am.Cancel(toCancel);
								toCancel.Cancel();
							}
						}
					}
				}
			}
		}

		public void applyNotificationsToSystem(List<shared_base.Notification> notifications)
		{
			using (AlarmManager am = (AlarmManager)context.GetSystemService(Context.AlarmService))
			{
				Type receiverClass = typeof(AbfallAlarmReceiver);
				// i is both the next request code and the count of registered alarms; entries
				// already in the past are skipped and use no code.
				int i = 0;
				const long WIDTH_MS = 15 * 60 * 1000;
				foreach (shared_base.Notification notification in notifications)
				{
					if (notification.Abstime > JavaSystem.CurrentTimeMillis())
					{
						using (Intent intent = new Intent(context, receiverClass))
						{
							intent.PutExtra("ABFALL_MESSAGE", notification.Message);
							using (PendingIntent pi = PendingIntent.GetBroadcast(context, i++, intent, 0))
							{
								if ((int)Build.VERSION.SdkInt >= 19)
								{
									// From API 19 the alarm may fire anywhere in a 15-minute
									// window centred on the due time; for example, a due time of
									// 12:00 gives 11:52:30 to 12:07:30.
									am.SetWindow(AlarmType.RtcWakeup, notification.Abstime - WIDTH_MS / 2, WIDTH_MS, pi);
								}
								else
								{
									am.Set(AlarmType.RtcWakeup, notification.Abstime, pi);
								}

								// Stops after 64 alarms, the range that clearNotifications scans.
								if (i >= 64)
								{
									break;
								}
							}
						}
					}
				}

				AppModel.log("registered " + i + " alarms");
			}
		}
	}

	[BroadcastReceiver]
	[IntentFilter(new string[] { Intent.ActionBootCompleted })]
	public class AbfallBootReceiver : BroadcastReceiver
	{
		public AbfallBootReceiver() : base()
		{
		}

		public override void OnReceive(Context context, Intent intent)
		{
			Log.Debug("dradavex", "on boot");

			context.StartService(new Intent(context, typeof(AbfallBootService)));
		}
	}

	[Service]
	public class AbfallBootService : Service
	{
		public AbfallBootService() : base()
		{
		}

		public override IBinder OnBind(Intent intent)
		{
			return null;
		}

		public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			Context context = this;
			new System.Threading.Tasks.Task(() =>
			{
				try
				{
					Log.Debug("dradavex", "reapplyNotifications");
					Files files = new Files(context);
					// Each file named <key>_android.channeldb2.current yields the key of one
					// AbfallDB whose notifications are registered again.
					string suffix = "_android.channeldb2.current";
					foreach (string file in files.listExternalFilesAt(string.Empty))
					{
						if (file.EndsWith(suffix))
						{
							string key = file.Replace(suffix, string.Empty);
							new AbfallDB(key, context).reapplyNotifications();
						}
					}
				}
				finally
				{
					// Stops the started service once the work ends, whether it succeeded or threw.
					StopSelf();
				}
			}).Start();

			// NotSticky: the system does not restart the service if it is killed.
			return StartCommandResult.NotSticky;
		}
	}

	[BroadcastReceiver]
	public class AbfallAlarmReceiver : BroadcastReceiver
	{
		public AbfallAlarmReceiver() : base()
		{
		}

		public override void OnReceive(Context context, Intent intent)
		{
			Log.Debug("dradavex", "on abfall alarm");

			string msg = intent.HasExtra("ABFALL_MESSAGE") ? intent.GetStringExtra("ABFALL_MESSAGE") : null;
			if (msg != null)
			{
				com.dradavex.ruegenapp.ApPushService.notify(msg, context, false);
			}
			else
			{
				AppModel.log("failed to notify, unknown message!");
			}
		}
	}
}
