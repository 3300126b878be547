using System.Collections;
using System.Collections.Generic;
using iCalLibrary.Property;

namespace iCalLibrary.Component
{
    /// <summary>
    /// A STANDARD or DAYLIGHT part of a time zone. Enumerating it gives its onsets in ascending
    /// order: DTSTART, then the RRULE dates, without end when the rule has none.
    /// </summary>
    public class iCalTimeZoneElement : iCalComponent, IEnumerable<iCalDateTimeStart>
    {
        public iCalTimeZone.ZoneType Type;
        public iCalDateTimeStart DateTimeStart;
        public iCalRecurrenceRule RRule;
        public iCalTimeZoneOffsetTo OffsetTo;

        #region Constructor
        public iCalTimeZoneElement(iCalTimeZone.ZoneType type)
        {
            Type = type;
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
        public override void SetTimeZoneOffsetToProperty(iCalLineContent content)
        {
            OffsetTo = new iCalTimeZoneOffsetTo(content, this);
        }
        #endregion

        public IEnumerator<iCalDateTimeStart> GetEnumerator()
        {
            if (DateTimeStart == null) yield break;
            // A copy, since iCalTimeZone.ToUTC may set the Value of what it receives.
            yield return (iCalDateTimeStart)DateTimeStart.Clone();
            var rule = new iCalRecurrenceRuleEnum(DateTimeStart, RRule);
            while (rule.MoveNext()) yield return rule.Current;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
