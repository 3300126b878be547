// The phone: installs the app's assets, launches its launcher activity, then runs one command a line from stdin
// (screen, tap, longtap, type, back, tab, menu, button, location, heading, scan, alarms, boot, link, notification,
// pick, time, language, start, seek, pull, swipe, pause, quit) and prints the screen after each.
using System;
using System.Globalization;
using Device;

/// <summary>
/// Each stdin line splits at its first space into command and argument; a false result, a malformed
/// number or a missing coordinate prints "(nothing to …)", and every command except an unknown one
/// reprints the screen.
/// </summary>
public static class Program
{
	public static int Main (string[] args)
	{
		var phone = new Phone (args.Length > 0 ? args [0] : null);
		Console.WriteLine ("data folder: " + phone.DataDir);
		if (!phone.Start ()) Console.WriteLine (phone.Problem);
		Console.Write (phone.Screen ());
		string line;
		while ((line = Console.ReadLine ()) != null) {
			line = line.Trim ();
			if (line.Length == 0) continue;
			int sp = line.IndexOf (' ');
			string cmd = sp < 0 ? line : line.Substring (0, sp), arg = sp < 0 ? string.Empty : line.Substring (sp + 1).Trim ();
			if (cmd == "quit") break;
			bool ok = true;
			var inv = CultureInfo.InvariantCulture;
			try {
				switch (cmd) {
				case "screen": break;
				case "tap": ok = phone.Tap (arg); break;
				case "longtap": ok = phone.LongTap (arg); break;
				case "type": ok = phone.Type (arg); break;
				case "back": ok = phone.Back (); break;
				case "tab": ok = phone.Tab (int.Parse (arg)); break;
				case "menu": ok = phone.Menu (arg); break;
				case "button": ok = phone.Button (arg); break;
				case "location":
					var ll = arg.Split (' ', StringSplitOptions.RemoveEmptyEntries);
					phone.Location (double.Parse (ll [0], inv), double.Parse (ll [1], inv));
					break;
				case "heading": phone.Heading (float.Parse (arg, inv)); break;
				case "scan": phone.Scan (arg); break;
				case "alarms": Console.WriteLine ("alarms fired: " + phone.FireAlarms ()); break;
				case "boot": phone.Boot (); break;
				case "link": ok = phone.Link (arg); break;
				case "notification": ok = phone.TapNotification (int.Parse (arg)); break;
				case "pick": ok = phone.Pick (arg); break;
				case "time": phone.SetTime (DateTime.ParseExact (arg, "yyyy-MM-dd'T'HH:mm", inv)); break;
				case "language": phone.SetLanguage (arg); break;
				case "start": ok = !phone.Running && phone.Start (); break;
				case "seek": ok = phone.Seek (int.Parse (arg)); break;
				case "pull": ok = phone.Pull (); break;
				case "swipe": ok = phone.Swipe (int.Parse (arg)); break;
				case "pause": ok = phone.Pause (); break;
				default: Console.WriteLine ("unknown command: " + cmd); continue;
				}
			} catch (FormatException) {
				ok = false;
			} catch (IndexOutOfRangeException) {
				ok = false;
			}
			if (!ok) Console.WriteLine ("(nothing to " + cmd + (arg.Length > 0 ? " " + arg : string.Empty) + ")");
			Console.Write (phone.Screen ());
		}
		return 0;
	}
}
