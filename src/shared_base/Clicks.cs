using System;
using System.Collections.Generic;

namespace shared_base
{
    /// <summary>
    /// Page views counted per view ID, kept in the "clicks" settings so they last until an update
    /// request has sent them ("pages") and Updater clears them.
    /// </summary>
    public class Clicks
    {
        private const string SETTINGS_NAME = "clicks";

        public static Clicks Instance { get; private set; }

        /// <summary>
        /// View ID to count, the count as a string.
        /// </summary>
        public Dictionary<string, string> Values { get; private set; }

        private Clicks(Dictionary<string, string> values)
        {
            Values = values;
        }

        public static void load()
        {
            Instance = new Clicks(new Settings(SETTINGS_NAME).load());
        }

        public void add(string viewID)
        {
            if (viewID == null)
            {
                return;
            }
            int count = Values.ContainsKey(viewID) ? Convert.ToInt32(Values[viewID]) : 0;
            Values[viewID] = (count + 1).ToString();
            new Settings(SETTINGS_NAME).store(Values);
        }

        public void clear()
        {
            Values.Clear();
            new Settings(SETTINGS_NAME).store(Values);
        }
    }
}
