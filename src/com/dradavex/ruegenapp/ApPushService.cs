/*
 * Fetches the latest push messages from the app server in the background and raises a system
 * notification for one not seen before. OnHandleIntent runs doWork, which starts a Pull and blocks
 * on its AutoResetEvent for up to three minutes. It then compares the downloaded JSON list with
 * the list stored by PullInfo, matching entries by their "date" value. Pull posts a form body from
 * its own worker thread and chains the request-stream and response callbacks, retrying with a
 * three-second delay before it signals the event. When a new message is found, the whole
 * downloaded list replaces the stored one, so the next run treats all of it as known.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Android.Support.V4.Content;
using System.IO;
using Android.Locations;
using shared_android;
using shared_base;
using System.Threading;
using Java.Net;
using Java.IO;
using System.Net;
using Java.Lang;

namespace com.dradavex.ruegenapp
{
	[Service]
	public class ApPushService : IntentService
	{
		public ApPushService() : base()
		{
		}

		/// <summary>
		/// Shared by every notify call, so each notification posted in this process gets a new ID
		/// and does not replace an earlier one; it starts at zero with each new process.
		/// </summary>
		static int notificationIDCounter = 0;

		protected override void OnHandleIntent(Intent intent)
		{
			// Errors of either Java or .NET type are logged and swallowed, and finally always
			// completes the wakeful intent, so the wake lock taken by the WakefulBroadcastReceiver
			// is released even after a failure.
			try
			{
				doWork();
			}
			catch (Java.Lang.Exception e)
			{
				Log.Error("dradavex", e, "message sync fail");
			}
			catch (System.Exception e)
			{
				Log.Error("dradavex", "message sync fail");
			}
			finally
			{
				WakefulBroadcastReceiver.CompleteWakefulIntent(intent);
			}
		}

		private void doWork()
		{
			Log.Debug("dradavex", "on work");
			// Three retries means up to four attempts in all: the first one plus one for each
			// retry after a non-200 or failed request.
			Pull pull = new Pull(shared_base.Setup.APP_ID, 3, this);
			pull.begin();
			// Blocks this worker thread until Pull signals or three minutes pass; after a timeout
			// Success has not been set to true, so nothing is shown.
			pull.AutoResetEvent.WaitOne(3 * 60 * 1000); // 3 minutes

			Log.Debug("dradavex", "pull completed: " + pull.Success);

			if (pull.Success)
			{
				PullInfo pullinfo = PullInfo.load(this);
				List<Dictionary<string, string>> lastPush = pullinfo.LastPushMessages;

				// Output holds only the body of the final attempt, because begin replaces the
				// stream each time it runs.
				byte[] bytes = pull.Output.ToArray();
				string json = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
				List<Dictionary<string, string>> newPush = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(json);

				// A message counts as new when its "date" matches no stored entry; if several are
				// new, the last one in the list wins and is the only one shown. Example: stored
				// dates A,B and downloaded A,C,D notify D only.
				Dictionary<string, string> pushMessage = null;
				foreach (Dictionary<string, string> d in newPush)
				{
					bool known = false;
					foreach (Dictionary<string, string> d2 in lastPush)
					{
						// Indexing throws if an entry has no "date" key; that exception is caught
						// and logged in OnHandleIntent.
						known |= d2["date"].Equals(d["date"]);
					}
					if (!known)
					{
						pushMessage = d;
					}
				}

				if (pushMessage != null)
				{
					notify(pushMessage["content"], this);

					// Stores the full downloaded list, not only the message shown, so every entry
					// in it counts as known next time; nothing is saved when no entry is new.
					pullinfo.LastPushMessages = newPush;
					pullinfo.save();
				}
			}
		}

		/// <summary>
		/// Builds a big-text notification with lights and sound that is cancelled when tapped, and
		/// posts it under the next counter ID. With clickable set, tapping opens MainActivity
		/// through a back stack built from its declared parents, and the PUSH_NOTIFICATION extra
		/// marks the launch as coming from a notification. Alarm notifications pass false and get
		/// no tap action. Failures are only logged.
		/// </summary>
		public static void notify(string message, Context context, bool clickable = true)
		{
			Log.Debug("dradavex", "notify: " + message);
			try
			{
				using (Android.App.Notification.BigTextStyle bigStyle = new Android.App.Notification.BigTextStyle())
				using (Android.App.Notification.Builder builder = new Android.App.Notification.Builder(context)
										.SetSmallIcon(global::dradavex.android.Resource.Drawable.icon)
										.SetStyle(bigStyle.BigText(message ?? string.Empty))
										.SetContentTitle(string.Empty)
										.SetAutoCancel(true)
										.SetDefaults(NotificationDefaults.Lights | NotificationDefaults.Sound)
										.SetContentText(message ?? string.Empty))
				{
					if (clickable)
					{
						Type mainActivityClass = typeof(global::dradavex.android.MainActivity);
						using (Intent resultIntent = new Intent(context, mainActivityClass))
						{
							resultIntent.SetAction(Intent.ActionMain);
							resultIntent.AddCategory(Intent.CategoryLauncher);
							// With the launcher action and category, SingleTop brings forward a
							// MainActivity that is already on top instead of stacking a new one.
							resultIntent.AddFlags(ActivityFlags.SingleTop);
							resultIntent.PutExtra("PUSH_NOTIFICATION", "yes");
							using (TaskStackBuilder stackBuilder = TaskStackBuilder.Create(context))
							{
								stackBuilder.AddParentStack(Java.Lang.Class.FromType(mainActivityClass));
								stackBuilder.AddNextIntent(resultIntent);
								// Request code 0 with UpdateCurrent makes every push reuse one
								// PendingIntent and overwrite its extras.
								using (PendingIntent resultPendingIntent = stackBuilder.GetPendingIntent(0, PendingIntentFlags.UpdateCurrent))
								{
									builder.SetContentIntent(resultPendingIntent);
								}
							}
						}
					}

					using (NotificationManager notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService))
					using (Android.App.Notification notification = builder.Build())
					{
						notificationManager.Notify(notificationIDCounter++, notification);
					}
				}
			}
			catch (System.Exception e)
			{
				Log.Error("dradavex", "message fail. " + e.Message);
			}
		}
	}

	/// <summary>
	/// Sends one POST to /appserv.xml on HOST_AND_PORT, asking for the latest Android push list for
	/// an app and this install's pull ID. Callers call begin, wait on AutoResetEvent, then read
	/// Success and Output. Output is filled from the request callbacks, so it is read only after
	/// the event is set.
	/// </summary>
	public class Pull
	{
		private byte[] postData;
		private int retriesLeft;

		private WebRequest webRequest;

		public Pull(string appID, int retriesLeft, Context context)
		{
			// Form body of the shape appid=...&type=latestpush_android&pullid=...
			string d = "appid=" + appID + "&type=latestpush_android";
			d += "&pullid=";
			d += getGUID(context);

			this.retriesLeft = retriesLeft;
			this.postData = new System.Text.UTF8Encoding(false).GetBytes(d);
			this.AutoResetEvent = new AutoResetEvent(false);
			Output = new MemoryStream();
		}

		public MemoryStream Output { get; private set; }
		public AutoResetEvent AutoResetEvent { get; private set; }
		public bool Success { get; private set; }

		/// <summary>
		/// Returns the pull ID stored under "guid" in the pull_guid settings. On first use it
		/// creates a random GUID and saves it, so the same install keeps sending the same ID.
		/// </summary>
		private string getGUID(Context context)
		{
			Dictionary<string, string> settings = new Settings("pull_guid", context).load();
			string guid = settings.ContainsKey("guid") ? settings["guid"] : null;
			if (guid == null)
			{
				settings["guid"] = System.Guid.NewGuid().ToString();
				guid = settings["guid"];
				new Settings("pull_guid", context).store(settings);
			}
			return guid;
		}

		private static void setStoredToken(string token)
		{
		}

		/// <summary>
		/// Each call runs on a new thread, first sleeping delay milliseconds if delay is positive,
		/// then starts the asynchronous request with this Pull as callback state. An exception here
		/// is only logged and complete is not called, so the waiter then depends on its own
		/// timeout.
		/// </summary>
		public void begin(long delay = 0)
		{
			Output = new MemoryStream();

			new System.Threading.Thread(() =>
			{
				try
				{
					if (delay > 0)
					{
						System.Threading.Thread.Sleep((int)delay);
					}

					this.webRequest = WebRequest.Create(shared_base.Setup.HOST_AND_PORT + "/appserv.xml");
					this.webRequest.Method = "POST";
					this.webRequest.ContentType = "application/x-www-form-urlencoded";
					// ContentLength must equal the number of bytes written in requesting.
					this.webRequest.ContentLength = this.postData.Length;

					this.webRequest.BeginGetRequestStream(requesting, this);
				}
				catch (System.Exception e)
				{
					Log.Error("dradavex", "pull begin fail. " + e.Message);
				}
			}).Start();
		}

		/// <summary>
		/// Writes the post body to the request stream and chains to responseReceived; any failure
		/// counts as status 0, which complete treats as a failed attempt.
		/// </summary>
		private static void requesting(IAsyncResult ar)
		{
			//Cast the state back!
			Pull pull = (Pull)ar.AsyncState;

			try
			{
				using (Stream stream = pull.webRequest.EndGetRequestStream(ar))
				{
					//Write the post data to the request stream
					stream.Write(pull.postData, 0, pull.postData.Length);
					stream.Close();
				}

				//Prepare the request for a response
				pull.webRequest.BeginGetResponse(responseReceived, pull);
			}
			catch (System.Exception e)
			{
				Log.Error("dradavex", "requesting fail. " + e.Message);
				pull.complete(0);
			}
		}

		/// <summary>
		/// Non-200 answers are not read, and their status code goes to complete. Exceptions count
		/// as status 0, including the WebException that EndGetResponse raises for HTTP error
		/// statuses.
		/// </summary>
		private static void responseReceived(IAsyncResult ar)
		{
			//Cast the state back!
			Pull pull = (Pull)ar.AsyncState;

			try
			{
				//for Android - HttpWebResponse
				HttpWebResponse response = (HttpWebResponse)pull.webRequest.EndGetResponse(ar);
				int statusCode = (int)response.StatusCode;

				// A 200 is read to its end, with or without a Content-Length (chunked answers have
				// none).
				if (statusCode == 200)
				{
					using (Stream responseStream = response.GetResponseStream())
					{
						// Copies the body in 512-byte chunks until Read returns 0.
						byte[] bytes = new byte[512];
						int bytesRead;

						while ((bytesRead = responseStream.Read(bytes, 0, bytes.Length)) != 0)
						{
							pull.Output.Write(bytes, 0, bytesRead);
						}
					}
				}

				//Done
				pull.complete(statusCode);
			}
			catch (System.Exception e)
			{
				Log.Error("dradavex", "poke responseReceived fail. " + e.Message);
				pull.complete(0);
			}
		}

		/// <summary>
		/// A non-200 code with retries left lowers the count and starts another attempt after 3000
		/// ms without signalling; otherwise Success is set and the waiter is released. Example:
		/// with 3 retries, four failures in a row end with Success false.
		/// </summary>
		private void complete(int httpStatusCode)
		{
			Log.Debug("dradavex", "request complete " + httpStatusCode);

			if (httpStatusCode != 200 && retriesLeft > 0)
			{
				retriesLeft--;
				begin(3000);
			}
			else
			{
				Success = httpStatusCode == 200;
				AutoResetEvent.Set();
			}
		}
	}

	/// <summary>
	/// Keeps the last downloaded push list as JSON under "dist.lastpush" in the pullsettings store.
	/// </summary>
	public class PullInfo
	{
		private Context context;

		private PullInfo(Context context)
		{
			this.context = context;
		}

		public List<Dictionary<string, string>> LastPushMessages { get; set; }

		/// <summary>
		/// On first use it creates an empty list and saves it at once, so later loads find the key.
		/// </summary>
		public static PullInfo load(Context context)
		{
			Dictionary<string, string> d;
			d = new Settings("pullsettings", context).load();

			if (!d.ContainsKey("dist.lastpush"))
			{
				PullInfo pullInfo = new PullInfo(context);
				pullInfo.LastPushMessages = new List<Dictionary<string, string>>();
				pullInfo.save();
				return pullInfo;
			}

			return new PullInfo(context)
			{
				LastPushMessages = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(d["dist.lastpush"]),
			};
		}

		/// <summary>
		/// Reloads the store before writing, so other keys in pullsettings are kept.
		/// </summary>
		public void save()
		{
			Dictionary<string, string> d = new Settings("pullsettings", context).load();
			d["dist.lastpush"] = Newtonsoft.Json.JsonConvert.SerializeObject(LastPushMessages);
			new Settings("pullsettings", context).store(d);
		}
	}
}
