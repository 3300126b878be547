using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using dradavex.android;

namespace shared_base
{
    /// <summary>
    /// The waste-collection channels of an app and the user's subscriptions to them.
    ///
    /// The app's bundle holds the channel database as the file "&lt;appID&gt;_android.channeldb2", a JSON
    /// object: {"times":[{"label":"Am Vortag, 18 Uhr","offset":-360}, …],
    /// "channels":[{"id":"rest","name":"Restmüll","dates":["2030-01-07", …]}, …]}.
    /// "times" are the reminder choices, offset in minutes from midnight (local time) of a
    /// collection date. Loading an app copies the database out of the bundle to the external file
    /// "&lt;appID&gt;_android.channeldb2.current", so that after a reboot the reminders can be set
    /// again from that file alone. Subscriptions are the settings "&lt;appID&gt;.abfall": channel ID to
    /// the chosen offset.
    ///
    /// Content: registerchannel://CHANNEL and unregisterchannel://CHANNEL subscribe and
    /// unsubscribe; items and blocks with abfall_channel="CHANNEL" are shown only while CHANNEL is
    /// subscribed, and a list or view holding such children is an abfall listing.
    /// </summary>
    public class AbfallDB
    {
        public const string DB_FILE_SUFFIX = "_android.channeldb2";
        public const string CHANNEL_ATTRIBUTE = "abfall_channel";

        private string appID;
        private Android.Content.Context context;

        public AbfallDB(string appID, Android.Content.Context context)
        {
            this.appID = appID;
            this.context = context;
        }

        /// <summary>
        /// Copies the database of the app being loaded out of its bundle; from then on this object
        /// stands for that app. An app without one leaves no stale copy behind.
        /// </summary>
        public void storeAbfallDBOutsideOfBundle()
        {
            appID = AppModel.CurrentApp.getID();
            string name = appID + DB_FILE_SUFFIX;
            Files files = new Files(context);
            files.removeExternalFile(name + ".current");
            foreach (DatResource res in State.getState().getDatResources(appID))
            {
                if (res.getFileLength(name) >= 0)
                {
                    byte[] data = res.getFile(name);
                    using (Stream stream = files.getExternalFile(name + ".current", true, false))
                    {
                        stream.Write(data, 0, data.Length);
                    }
                    return;
                }
            }
        }

        public bool dbAvailable()
        {
            return new Files(context).fileExists(appID + DB_FILE_SUFFIX + ".current", true);
        }

        public bool isAbfallListing(XmlNode viewNode)
        {
            foreach (XmlNode child in viewNode)
            {
                if (child.hasNonEmptyAttribute(CHANNEL_ATTRIBUTE))
                {
                    return true;
                }
            }
            return false;
        }

        public void applyItemFilter(PageModel pm)
        {
            pm.ItemFilter = new AbfallFilter(this);
        }

        /// <summary>
        /// registerchannel://CHANNEL: asks for the reminder time ("abfall.time.select"), then
        /// subscribes.
        /// </summary>
        public void registerRaw(string target, PageModel current)
        {
            string channel = target.Substring("registerchannel://".Length);
            Database db = load();
            if (db == null)
            {
                return;
            }
            string[] labels = new string[db.times.Count];
            for (int i = 0; i < labels.Length; i++)
            {
                labels[i] = db.times[i].label;
            }
            new SimpleDialog().showDialog(Strings.getString("abfall.time.select"), labels, (index) =>
            {
                Dictionary<string, string> registered = getRegistered();
                registered[channel] = db.times[index].offset.ToString(CultureInfo.InvariantCulture);
                storeRegistered(registered);
                Toast.toast(Strings.getString("abfall.registered"), false);
                refresh(current);
            });
        }

        /// <summary>
        /// unregisterchannel://CHANNEL: asks "abfall.unregister.confirm", then unsubscribes.
        /// </summary>
        public void unregisterRaw(string target, PageModel current)
        {
            string channel = target.Substring("unregisterchannel://".Length);
            SimpleDialog.showYesNoDialog(Strings.getString("abfall.unregister.confirm"), (yes) =>
            {
                if (yes)
                {
                    Dictionary<string, string> registered = getRegistered();
                    registered.Remove(channel);
                    storeRegistered(registered);
                    Toast.toast(Strings.getString("abfall.unregistered"), false);
                    refresh(current);
                }
            });
        }

        /// <summary>
        /// Replaces the system's reminders with one per future date of every subscribed channel,
        /// earliest first. Needs only the stored database file, the settings and the context.
        /// </summary>
        public void reapplyNotifications()
        {
            List<Notification> notifications = new List<Notification>();
            Database db = load();
            if (db != null)
            {
                Dictionary<string, string> registered = getRegistered();
                foreach (Channel channel in db.channels)
                {
                    if (!registered.ContainsKey(channel.id))
                    {
                        continue;
                    }
                    int offset = Convert.ToInt32(registered[channel.id], CultureInfo.InvariantCulture);
                    foreach (string date in channel.dates)
                    {
                        DateTime day = DateTime.ParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                        DateTime at = DateTime.SpecifyKind(day.AddMinutes(offset), DateTimeKind.Local);
                        Notification n = new Notification();
                        n.Abstime = new DateTimeOffset(at).ToUnixTimeMilliseconds();
                        n.Message = channel.name + ", " + day.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
                        notifications.Add(n);
                    }
                }
            }
            notifications.Sort((a, b) => a.Abstime.CompareTo(b.Abstime));
            AndroidAbfall abfall = new AndroidAbfall(context);
            abfall.clearNotifications();
            abfall.applyNotificationsToSystem(notifications);
        }

        private void refresh(PageModel current)
        {
            reapplyNotifications();
            if (current is ListViewModel)
            {
                ((ListViewModel)current).reset();
            }
            else if (current != null)
            {
                current.notifyModelUpdated();
            }
        }

        private Dictionary<string, string> getRegistered()
        {
            return new Settings(appID + ".abfall", context).load();
        }

        private void storeRegistered(Dictionary<string, string> registered)
        {
            new Settings(appID + ".abfall", context).store(registered);
        }

        /// <summary>
        /// The stored copy, or null when there is none.
        /// </summary>
        private Database load()
        {
            string name = appID + DB_FILE_SUFFIX + ".current";
            Files files = new Files(context);
            if (!files.fileExists(name, true))
            {
                return null;
            }
            using (Stream stream = files.getExternalFile(name, false, true))
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                return JsonConvert.DeserializeObject<Database>(reader.ReadToEnd());
            }
        }

        private class Database
        {
            public List<ReminderTime> times = new List<ReminderTime>();
            public List<Channel> channels = new List<Channel>();
        }

        private class ReminderTime
        {
            public string label;
            public int offset;
        }

        private class Channel
        {
            public string id;
            public string name;
            public List<string> dates = new List<string>();
        }

        /// <summary>
        /// Hides items and blocks of channels the user has not subscribed to.
        /// </summary>
        private class AbfallFilter : ModelFilter
        {
            private AbfallDB db;

            public AbfallFilter(AbfallDB db)
            {
                this.db = db;
            }

            public override bool include(PageItemModel model)
            {
                string channel = model.getNode().getNonEmptyAttribute(CHANNEL_ATTRIBUTE);
                return channel == null || db.getRegistered().ContainsKey(channel);
            }
        }
    }
}
