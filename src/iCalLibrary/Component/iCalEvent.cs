using System;
using System.Collections;
using System.Collections.Generic;
using iCalLibrary.Property;

namespace iCalLibrary.Component
{
    /// <summary>
    /// Represents an event. Enumerating it gives its occurrences, the event itself first.
    /// </summary>
    public class iCalEvent : iCalEntry, IEnumerable<iCalEvent>
    {
        /// <summary>
        /// Represents the iCalendar name.
        /// </summary>
        public new static string RepName = "vevent";
        public iCalDateTimeEnd DateTimeEnd;
        public iCalDuration Duration;

        #region Constructor
        public iCalEvent()
        {
        }
        #endregion
        #region Override function
        public override void SetDateTimeEndProperty(iCalLineContent content)
        {
            DateTimeEnd = new iCalDateTimeEnd(content, this);
        }
        public override void SetDurationProperty(iCalLineContent content)
        {
            Duration = new iCalDuration(content, this);
        }
        #endregion

        /// <summary>
        /// The start in UTC (see iCalDateTimeStart.ToUTC); a date gives its midnight.
        /// </summary>
        public DateTime GetStartUTC(TimeZoneInfo tzInfo)
        {
            return DateTimeStart.ToUTC(tzInfo).toSystemTime();
        }

        /// <summary>
        /// The end in UTC: DTEND, else the start plus DURATION, else the next day for a date and
        /// the start itself for a date-time.
        /// </summary>
        public DateTime GetEndUTC(TimeZoneInfo tzInfo)
        {
            if (DateTimeEnd != null) return DateTimeEnd.ToUTC(tzInfo).toSystemTime();
            DateTime start = GetStartUTC(tzInfo);
            if (Duration != null) return start + Duration.Value;
            return DateTimeStart.Value.Time == null ? start.AddDays(1) : start;
        }

        /// <summary>
        /// The occurrence that starts at start: a copy whose DTEND moves along with it.
        /// </summary>
        public iCalEvent RecalcFromStartTime(iCalDateTimeStart start)
        {
            var ret = (iCalEvent)Clone();
            ret.Original = this;
            ret.DateTimeEnd = (iCalDateTimeEnd)MoveWithStart(DateTimeEnd, start);
            ret.DateTimeStart = start;
            return ret;
        }

        public IEnumerator<iCalEvent> GetEnumerator()
        {
            return new iCalEventEnum(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
