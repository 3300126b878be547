using System;
using System.IO;
using System.Text;
using iCalLibrary;
using iCalLibrary.Component;
using shared_base;

namespace dradavex.android
{
	/// <summary>
	/// An .ics link in a web page: downloads the file, reads its first event with iCalLibrary and
	/// offers it to the calendar ("calendarexport.confirm") the way a list row's calendar export
	/// does. Times without a zone are taken as the device's local time.
	/// </summary>
	public class IcsSupport : DownloadCallback
	{
		private string url;
		private MemoryStream stream = new MemoryStream ();

		public IcsSupport (string rawUrl)
		{
			this.url = rawUrl;
		}

		public void process ()
		{
			Download download = new Download (this, stream);
			download.ExternalUrl = true;
			download.setPath (url);
			download.begin (true, true);
		}

		public void downloadComplete (string errorMessage, int httpStatusCode)
		{
			if (errorMessage != null) {
				shared_base.Toast.toast (errorMessage, true);
				return;
			}
			iCalEvent ev = null;
			try {
				iCalendarCollection calendars = new iCalParser ().Parse (new UTF8Encoding (false).GetString (stream.ToArray ()));
				foreach (iCalendar calendar in calendars.CalendarList) {
					if (calendar.Events.Count > 0) {
						ev = calendar.Events [0];
						break;
					}
				}
			} catch (Exception e) {
				AppModel.log ("ics parse failed: " + e.Message);
				shared_base.Toast.toast (e.Message, true);
				return;
			}
			if (ev == null) {
				AppModel.log ("ics without event: " + url);
				return;
			}
			long begin = epochMillis (ev.GetStartUTC (TimeZoneInfo.Local));
			long end = epochMillis (ev.GetEndUTC (TimeZoneInfo.Local));
			string title = ev.Summary == null ? string.Empty : ev.Summary.Value.Text;
			string description = ev.Description == null ? string.Empty : ev.Description.Value.Text;
			string location = ev.Location == null ? string.Empty : ev.Location.Value.Text;
			SimpleDialog.showYesNoDialog (Strings.getString ("calendarexport.confirm"), (yes) => {
				if (yes) {
					ApCellView.insertKalendarEvent (begin, end, title, description, location);
				}
			});
		}

		private static long epochMillis (DateTime utc)
		{
			return (long)(utc - new DateTime (1970, 1, 1)).TotalMilliseconds;
		}
	}
}
