/*
 * Groups an app ID with the dat resources that hold its data. The ID falls back to the first dat's
 * default app, which is also kept as FirstResource.
 */
using System.Collections.Generic;

namespace shared_base
{
	public class VirtualApp
	{
		public VirtualApp(DatResource datResource, string appID = null) {
			AppID = appID == null ? datResource.DefaultAppID : appID;
			Dat = new List<DatResource>();
			Dat.Add(datResource);
			FirstResource = datResource;
		}

		public string AppID { get; private set; }
		public List<DatResource> Dat { get; private set; }
		public DatResource FirstResource { get; private set; }
	}
}
