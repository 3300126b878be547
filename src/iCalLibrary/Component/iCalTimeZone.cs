using System;
using System.Collections.Generic;
using System.Linq;
using iCalLibrary.DataType;

namespace iCalLibrary.Component
{
    /// <summary>
    /// Represents a component about time zone.
    /// </summary>
    public class iCalTimeZone : iCalComponent
    {
        /// <summary>
        /// Collection of iCalTimeZoneElement. It contains the offset made from category iCalTimeZone.ZoneType.
        /// </summary>
        public List<iCalTimeZoneElement> Elements = new List<iCalTimeZoneElement>();
        /// <summary>
        /// Represents the frequency that time zone will change.
        /// </summary>
        public enum ZoneType  { Standard , DayLight };
        /// <summary>
        /// Represents the iCalendar name.
        /// </summary>
        public new static string RepName = "vtimezone";
        /// <summary>
        /// Defines the time zone ID.
        /// </summary>
        public Property.iCalTimeZoneIdentifierProperty TimeZoneId;

        #region Constructor
        public iCalTimeZone() :base() { }
        #endregion
        #region Override function
        /// <summary>
        /// Adds child Calendar component.
        /// </summary>
        /// <param name="child">Added Calendar component.</param>
        public override void AddChild(iCalComponent child)
        {
            // Only time zone elements are kept; any other child component is ignored.
            if (child is iCalTimeZoneElement)
            {
                Elements.Add((iCalTimeZoneElement)child);
            }
        }
        public override void SetTimeZoneIdentifierProperty(iCalLineContent content)
        {
            TimeZoneId = new Property.iCalTimeZoneIdentifierProperty(content, this);
        }
        #endregion
        /// <summary>
        /// Converts the date time to UTC considering the frequency and change date time.
        /// </summary>
        /// <param name="src">Date time to be converted.</param>
        /// <returns>UTC date time.</returns>
        public iCalLibrary.DataType.iCalDateTime ToUTC(iCalDateTime src)
        {
            // Works on a clone so src is left unchanged. Date-only values and values already in
            // UTC come back as they are.
            iCalDateTime result = (iCalDateTime)src.Clone();
            if (result.Time == null || result.Time.IsUTC) return result;
            Property.iCalDateTimeStart latest = new Property.iCalDateTimeStart(Parent);
            latest.Value = new DataType.iCalDateTime();
            iCalTimeZoneElement latestOffset = null;

            // Finds the latest transition at or before src across all elements; the OffsetTo of
            // that element applies.
            foreach (var el in Elements)
            {
                // A rule whose UNTIL is already before src counts as a single transition at UNTIL,
                // so its occurrences are not walked.
                if (el.RRule != null && el.RRule.Value != null &&  el.RRule.Value.Until != null && el.RRule.Value.Until < src && latest.Value < el.RRule.Value.Until)
                {
                    latest.Value = el.RRule.Value.Until;
                    latestOffset = el;
                    continue;
                }
                foreach (var day in el)
                {
                    // Occurrences are taken as ascending. A transition equal to src still applies.
                    if (src < day.Value) break;
                    
                    if (latest < day)
                    {
                        latest = day;
                        latestOffset = el;
                    }
                }
            }
            // Reached when no element has a transition at or before src.
            if (latestOffset == null)
                throw new Exception("TimeZone " + TimeZoneId.Value + " is not correct");
            DataType.iCalUTCOffset offset = latestOffset.OffsetTo.Value;
            // Local time minus the offset gives UTC, e.g. 10:00 at +09:00 becomes 01:00.
            result -= offset;
            result.Time.IsUTC = true;
            return result;
        }
    }
}
