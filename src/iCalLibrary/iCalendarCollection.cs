namespace iCalLibrary
{

    using System;
    using System.Collections.Generic;

    using iCalLibrary.Component;

    /// <summary>Represents a collection of iCalendars</summary>
    public class iCalendarCollection : iCalComponent
    {
        /// <summary>A collection of iCalendars</summary>
        public List<iCalendar> CalendarList = new List<iCalendar>();

        /// <summary>Constructs a new calendar list</summary>
        public iCalendarCollection()
        {
        }

        /// <summary>Add child communication</summary>
        /// <param name="child">The iCalComponent to add</param>
        public override void AddChild(iCalComponent child)
        {
            // Children that are not iCalendar instances are dropped without error, so only
            // calendars are ever queried.
            var cal = child as iCalendar;
            if (cal != null)
            {
                CalendarList.Add(cal);
            }
        }

        /// <summary>Get all events for the specified date</summary>
        /// <param name="year">The four-digit year</param>
        /// <param name="month">The numeric month (1-12)</param>
        /// <param name="day">The day (1-31)</param>
        /// <returns>All iCalEvents contained across all the calendars in this collection that occur on the specified day</returns>
        public List<iCalEvent> GetEventByDay(int year, int month, int day)
        {
            // Results are concatenated in CalendarList order with no merging of duplicates; an
            // empty collection gives an empty list, and every call builds a new list.
            var ret = new List<iCalEvent>();
            foreach (var cal in CalendarList)
            {
                ret.AddRange(cal.GetEventByDay(year, month, day));
            }
            return ret;
        }

        /// <summary>Get all events for the specified date</summary>
        /// <param name="year">The four-digit year</param>
        /// <param name="month">The numeric month (1-12)</param>
        /// <param name="day">The day (1-31)</param>
        /// <param name="tzInfo">The default time zone used when a time zone identifier is not specified</param>
        /// <returns>All iCalEvents contained across all the calendars in this collection that occur on the specified day</returns>
        public List<iCalEvent> GetEventByDay(int year, int month, int day, TimeZoneInfo tzInfo)
        {
            // Same merge as the overload above, but each calendar receives tzInfo as its default
            // zone.
            var ret = new List<iCalEvent>();
            foreach (var cal in CalendarList)
            {
                ret.AddRange(cal.GetEventByDay(year, month, day, tzInfo));
            }
            return ret;
        }

        /// <summary>Get all to dos for the specified date</summary>
        /// <param name="year">The four-digit year</param>
        /// <param name="month">The numeric month (1-12)</param>
        /// <param name="day">The day (1-31)</param>
        /// <param name="includesNoDateEntry">if set to <c>true</c> add todos with no date.</param>
        /// <returns>All iCalToDos contained across all the calendars in this collection that either have their due date identified as the specified day</returns>
        public List<iCalToDo> GetToDoByDay(int year, int month, int day, bool includesNoDateEntry)
        {
            // Each calendar decides on its own whether undated to-dos are included, and their
            // order follows CalendarList.
            var ret = new List<iCalToDo>();
            foreach (var cal in CalendarList)
            {
                ret.AddRange(cal.GetToDoByDay(year, month, day, includesNoDateEntry));
            }
            return ret;
        }

        /// <summary>Get all to dos for the specified date</summary>
        /// <param name="year">The four-digit year</param>
        /// <param name="month">The numeric month (1-12)</param>
        /// <param name="day">The day (1-31)</param>
        /// <param name="includesNoDateEntry">if set to <c>true</c> add todos with no date.</param>
        /// <param name="tzInfo">The default time zone used when a time zone identifier is not specified</param>
        /// <returns>All iCalToDos contained across all the calendars in this collection that either have their due date identified as the specified day</returns>
        public List<iCalToDo> GetToDoByDay(int year, int month, int day, bool includesNoDateEntry, TimeZoneInfo tzInfo)
        {
            // The tzInfo value is passed through unchanged to every calendar, which uses it as the
            // default zone for its due dates.
            var ret = new List<iCalToDo>();
            foreach (var cal in CalendarList)
            {
                ret.AddRange(cal.GetToDoByDay(year, month, day, includesNoDateEntry, tzInfo));
            }
            return ret;
        }
    }
}
