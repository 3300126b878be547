using System.Collections.Generic;
using iCalLibrary.Property;

namespace iCalLibrary.Component
{
    /// <summary>
    /// Common part of events, to dos and journals: start, recurrence and descriptive text.
    /// </summary>
    public class iCalEntry : iCalComponent
    {
        /// <summary>
        /// For an occurrence made by enumerating an entry, the entry it was made from.
        /// </summary>
        public iCalEntry Original;
        public iCalDateTimeStart DateTimeStart;
        public iCalRecurrenceRule RRule;
        /// <summary>
        /// RDATE values in the order they were read.
        /// </summary>
        public List<iCalDateTimeStart> RecurrenceDates = new List<iCalDateTimeStart>();
        public iCalSummary Summary;
        public iCalDescription Description;
        public iCalLocation Location;

        #region Constructor
        public iCalEntry()
        {
        }
        #endregion
        #region Override function
        public override void SetDateTimeStartProperty(iCalLineContent content)
        {
            DateTimeStart = new iCalDateTimeStart(content, this);
        }
        public override void SetRecurrenceRuleProperty(iCalLineContent content)
        {
            RRule = new iCalRecurrenceRule(content, this);
        }
        public override void SetRecurrenceDateProperty(iCalLineContent content)
        {
            // One line may list several dates; a PERIOD "start/end" counts by its start.
            foreach (string value in content.Value.Split(','))
            {
                RecurrenceDates.Add(new iCalDateTimeStart(content, value.Split('/')[0], this));
            }
        }
        public override void SetSummaryProperty(iCalLineContent content)
        {
            Summary = new iCalSummary(content, this);
        }
        public override void SetDescriptionProperty(iCalLineContent content)
        {
            Description = new iCalDescription(content, this);
        }
        public override void SetLocationProperty(iCalLineContent content)
        {
            Location = new iCalLocation(content, this);
        }
        #endregion

        /// <summary>
        /// RDATE values in ascending order.
        /// </summary>
        public List<iCalDateTimeStart> GetSortedRecurrenceDateTimes()
        {
            var ret = new List<iCalDateTimeStart>(RecurrenceDates);
            ret.Sort((a, b) => a.Value.toSystemTime().CompareTo(b.Value.toSystemTime()));
            return ret;
        }

        /// <summary>
        /// Shallow copy: an occurrence replaces its start and end properties, it never changes them.
        /// </summary>
        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// A copy of prop moved as far as start lies from DateTimeStart; null stays null.
        /// </summary>
        protected iCalDateTimeStart MoveWithStart(iCalDateTimeStart prop, iCalDateTimeStart start)
        {
            if (prop == null || DateTimeStart == null) return prop;
            var ret = (iCalDateTimeStart)prop.Clone();
            ret.Value = prop.Value.Add(start.Value.toSystemTime() - DateTimeStart.Value.toSystemTime());
            return ret;
        }
    }
}
