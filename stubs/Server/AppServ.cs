// Stand-in for the app's server (see ServerMain.cs): /appserv.xml by type, and /getmap. The answers are
// computed from the request and the files in the data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

public partial class ServerMain
{
	static readonly DateTime RosterStart = new DateTime (2024, 1, 1);

	Reply AppServ (Dictionary<string, string> p)
	{
		switch (Get (p, "type")) {
		case "latestpush_android":
			return Push (p);
		case "news":
			return News (p);
		case "wetter":
			return Wetter (p);
		case "apotheken":
			return Apotheken (p);
		case "applist_no_scan":
			return Reply.Json (new { apps = Apps (false) });
		case "applist_no_scan_even_invalid":
			return Reply.Json (new { apps = Apps (true) });
		default:
			return new Reply (400, "unknown type: " + Get (p, "type"));
		}
	}

	/// <summary>
	/// The push messages of the app from push.csv (appid;date;content), oldest first, so the newest
	/// is last as Pull expects; the app tells messages apart by date.
	/// </summary>
	Reply Push (Dictionary<string, string> p)
	{
		return Reply.Json (Csv ("push.csv", 3).Where (f => f [0] == Get (p, "appid")).OrderBy (f => f [1], StringComparer.Ordinal)
			.Select (f => new Dictionary<string, string> { ["date"] = f [1], ["content"] = f [2] }));
	}

	/// <summary>
	/// The news items of the app (and of the channel, when one is asked for) from news.json, newest
	/// first, each {title, text, date}.
	/// </summary>
	Reply News (Dictionary<string, string> p)
	{
		string channel = Get (p, "channel");
		return Reply.Json (JArray.Parse (File.ReadAllText (Path.Combine (data, "news.json")))
			.Where (i => (string)i ["appid"] == Get (p, "appid") && (channel.Length == 0 || (string)i ["channel"] == channel))
			.OrderByDescending (i => (string)i ["date"], StringComparer.Ordinal)
			.Select (i => new { title = (string)i ["title"], text = (string)i ["text"], date = (string)i ["date"] }));
	}

	static readonly string[] beaufort = { "Windstille", "leiser Zug", "leichte Brise", "schwache Brise", "mäßige Brise", "frische Brise",
		"starker Wind", "steifer Wind", "stürmischer Wind", "Sturm", "schwerer Sturm", "orkanartiger Sturm", "Orkan" };
	static readonly int[] beaufortFrom = { 1, 6, 12, 20, 29, 39, 50, 62, 75, 89, 103, 118 };

	/// <summary>
	/// The forecast for wetter_ort from wetter.csv (ort;tag;tageszeit;temp;keyword;bild;wind_kmh;
	/// wind_richtung, tag 0 = today): 8 entries [label, keyword, [image, wide image], temperature]
	/// for 4 days early/late, then 8 wind entries [label, Beaufort name, [image], text].
	/// </summary>
	Reply Wetter (Dictionary<string, string> p)
	{
		string ort = Get (p, "wetter_ort");
		List<string[]> rows = Csv ("wetter.csv", 8).Where (f => string.Equals (f [0], ort, StringComparison.OrdinalIgnoreCase))
			.OrderBy (f => int.Parse (f [1])).ThenBy (f => f [2] == "spaet" ? 1 : 0).Take (8).ToList ();
		if (rows.Count == 0)
			return new Reply (404, "no forecast for " + ort);
		if (rows.Count < 8)
			return new Reply (500, "forecast for " + ort + " has " + rows.Count + " of 8 entries");
		JArray weather = new JArray (), wind = new JArray ();
		foreach (string[] f in rows) {
			string label = DateTime.Today.AddDays (int.Parse (f [1])).ToString ("yyyy-MM-dd") + " " + f [2];
			weather.Add (new JArray (label, f [4], new JArray (f [5], f [5] + "_wide"), f [3] + "°C"));
			int kmh = int.Parse (f [6]);
			int bft = beaufortFrom.Count (v => kmh >= v);
			wind.Add (new JArray (label, beaufort [bft], new JArray ("wind_" + f [7].ToLowerInvariant ()), f [7] + " " + kmh + " km/h (" + bft + " Bft)"));
		}
		foreach (JToken w in wind)
			weather.Add (w);
		return Reply.Json (weather);
	}

	/// <summary>
	/// The pharmacies on duty from apotheken.csv (apotheke;strasse;plz;ort;tel;lat;lng). The duty
	/// rotates daily among the pharmacies of each town, in file order. zeitraum is a number of days
	/// from today ("woche" is 7, default 1); plz and ort filter; with lat/lng the nearest come first
	/// each day; count limits the answer.
	/// </summary>
	Reply Apotheken (Dictionary<string, string> p)
	{
		string plz = Get (p, "plz"), ort = Get (p, "ort"), zeitraum = Get (p, "zeitraum");
		int days, count;
		if (!int.TryParse (zeitraum, out days) || days < 1)
			days = zeitraum == "woche" ? 7 : 1;
		double lat, lng;
		bool located = double.TryParse (Get (p, "lat"), NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
			& double.TryParse (Get (p, "lng"), NumberStyles.Float, CultureInfo.InvariantCulture, out lng);
		List<IGrouping<string, string[]>> towns = Csv ("apotheken.csv", 7).GroupBy (f => f [3]).ToList ();
		IEnumerable<object> found = Enumerable.Range (0, days).SelectMany (d => {
			DateTime day = DateTime.Today.AddDays (d);
			return towns.Select (t => t.ElementAt ((int)((day - RosterStart).TotalDays % t.Count ())))
				.Where (f => (plz.Length == 0 || f [2] == plz) && (ort.Length == 0 || string.Equals (f [3], ort, StringComparison.OrdinalIgnoreCase)))
				.OrderBy (f => located ? Km (lat, lng, f [5], f [6]) : 0)
				.Select (f => new { datum = day.ToString ("dd.MM.yyyy"), apotheke = f [0], strasse = f [1], plz = f [2], ort = f [3], tel = f [4], lat = f [5], lng = f [6] });
		});
		if (int.TryParse (Get (p, "count"), out count) && count > 0)
			found = found.Take (count);
		return Reply.Json (found);
	}

	static double Km (double lat, double lng, string lat2, string lng2)
	{
		double rad = Math.PI / 180, la = double.Parse (lat2, CultureInfo.InvariantCulture), ln = double.Parse (lng2, CultureInfo.InvariantCulture);
		double h = Math.Pow (Math.Sin ((la - lat) * rad / 2), 2) + Math.Cos (lat * rad) * Math.Cos (la * rad) * Math.Pow (Math.Sin ((ln - lng) * rad / 2), 2);
		return 12742 * Math.Asin (Math.Sqrt (h));
	}

	/// <summary>
	/// /getmap?route=lat0,lng0,lat1,lng1: a straight path of 5 points from start to end, or an empty
	/// route when an end lies outside the area of gebiet.csv (south;west;north;east).
	/// </summary>
	Reply Route (Dictionary<string, string> p)
	{
		double[] v = Get (p, "route").Split (',').Select (s => double.Parse (s, CultureInfo.InvariantCulture)).ToArray ();
		if (v.Length != 4)
			return new Reply (400, "route needs lat0,lng0,lat1,lng1");
		double[] area = Csv ("gebiet.csv", 4).First ().Select (s => double.Parse (s, CultureInfo.InvariantCulture)).ToArray ();
		Func<double, double, bool> inside = (la, ln) => la >= area [0] && ln >= area [1] && la <= area [2] && ln <= area [3];
		List<double> route = new List<double> ();
		if (inside (v [0], v [1]) && inside (v [2], v [3])) {
			for (int i = 0; i <= 4; i++) {
				route.Add (Math.Round (v [0] + (v [2] - v [0]) * i / 4, 6));
				route.Add (Math.Round (v [1] + (v [3] - v [1]) * i / 4, 6));
			}
		}
		return Reply.Json (new { route });
	}
}
