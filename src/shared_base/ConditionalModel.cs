/*
 * Base for models that wrap an XmlNode and sit in a chain of container models, with helpers that
 * decide from node attributes whether a model is shown now on this platform. The constructor
 * stores the node and container, then calls the rewriteAttributes hook. A small ActionTarget
 * holder pairing a label with a target string sits alongside.
 */
using System;

namespace shared_base
{
    public class ConditionalModel
    {
        protected ConditionalModel containerModel;
        protected XmlNode node;

        /// <summary>
        /// rewriteAttributes runs from here, before any derived constructor body, so an override
        /// sees only node and containerModel set.
        /// </summary>
        protected ConditionalModel(XmlNode node, ConditionalModel containerModel = null)
        {
            this.node = node;
            this.containerModel = containerModel;
            rewriteAttributes();
        }

        protected virtual void rewriteAttributes()
        {

        }

        /// <summary>
        /// The search starts at the container, not at this model, and returns null when no
        /// PageModel is found up the chain.
        /// </summary>
        public PageModel getPageModel()
        {
            ConditionalModel model = containerModel;
            while (model != null)
            {
                if (model is PageModel)
                {
                    return (PageModel)model;
                }
                model = model.containerModel;
            }
            return null;
        }

        public XmlNode getNode()
        {
            return node;
        }

        /// <summary>
        /// Reads "expire", then "expire0", "expire1" and so on, stopping at the first missing one,
        /// and returns the largest value, or 0 when none exists. Example: expire=100 and
        /// expire0=300 with no expire1 give 300.
        /// </summary>
        public long getLatestExpireMillis()
        {

            Int64 latestTick = 0;
            for (int i = -1; i < 1000; i++)
            {
                string att = i == -1 ? "expire" : "expire" + i;
                if (!node.hasNonEmptyAttribute(att))
                {
                    break;
                }
                latestTick = Math.Max(latestTick, Convert.ToInt64(node.getNonEmptyAttribute(att)));
            }
            return latestTick;
        }
        public static readonly Int64 UnixEpochTicks = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks;
        public bool isEnabled()
        {
            string platform = "android";


            String enabledTags = node.getNonEmptyAttribute("os");

            // The os attribute passes when it is absent, "android" or "droid"; any other value
            // disables the model.
            if (enabledTags != null && !enabledTags.Equals(platform))
            {
                if (platform.Equals("android") && enabledTags.Equals("droid"))
                {
                    // all clear
                }
                else if (platform.Equals("ios") && enabledTags.Equals("iphone"))
                {
                    // all clear
                }
                else
                {
                    return false;
                }
            }

            // Each index forms one begin/expire window. The model is enabled when any window holds
            // the current time, checked in order up to the first index with neither attribute.
            for (int i = -1; i < 1000; i++)
            {
                String beginKey = i == -1 ? "begin" : "begin" + i;
                String expireKey = i == -1 ? "expire" : "expire" + i;
                if (!node.hasNonEmptyAttribute(beginKey) && !node.hasNonEmptyAttribute(expireKey))
                {
                    // Nothing at the unsuffixed index means no time limit at all. A gap at a later
                    // index means every earlier window already failed.
                    if (i == -1)
                    {
                        // no time constraint
                        return true;
                    }
                    return false;
                }

                // Attribute values are milliseconds since the Unix epoch, turned into DateTime
                // ticks at 10000 per millisecond. A missing begin means no lower bound and a
                // missing expire means no upper bound; both ends are inclusive.
                long beginMillis = node.hasNonEmptyAttribute(beginKey) ? Convert.ToInt64(node.getNonEmptyAttribute(beginKey)) * 10000 + UnixEpochTicks : 0;
                long expireMillis = node.hasNonEmptyAttribute(expireKey) ? Convert.ToInt64(node.getNonEmptyAttribute(expireKey)) * 10000 + UnixEpochTicks : Int64.MaxValue;
                long now = System.DateTime.UtcNow.Ticks;

                if (now >= beginMillis && now <= expireMillis)
                {
                    return true;
                }
            }

            AppModel.log("should not be reached !!!");
            return true;
        }

    }

    public class ActionTarget
    {
        public ActionTarget()
        {
        }
        public string Label { get; set; }
        public string Target { get; set; }
    }
}
