using System;
using System.Collections.Generic;

namespace iCalLibrary.Component
{
    /// <summary>
    /// Represents one iCalendar (VCALENDAR) with its events, to dos and time zones.
    /// </summary>
    public class iCalendar : iCalComponent
    {
        /// <summary>
        /// Represents the iCalendar name.
        /// </summary>
        public new static string RepName = "vcalendar";
        public List<iCalEvent> Events = new List<iCalEvent>();
        public List<iCalToDo> ToDos = new List<iCalToDo>();
        public List<iCalTimeZone> TimeZones = new List<iCalTimeZone>();

        #region Constructor
        public iCalendar()
        {
        }
        #endregion
        #region Override function
        public override void AddChild(iCalComponent child)
        {
            // Journals, free/busy and unknown components are dropped.
            if (child is iCalEvent) Events.Add((iCalEvent)child);
            else if (child is iCalToDo) ToDos.Add((iCalToDo)child);
            else if (child is iCalTimeZone) TimeZones.Add((iCalTimeZone)child);
        }
        #endregion

        /// <summary>
        /// The VTIMEZONE whose TZID is tzid, or null.
        /// </summary>
        public iCalTimeZone FindTimeZone(string tzid)
        {
            foreach (var zone in TimeZones)
            {
                if (zone.TimeZoneId != null && zone.TimeZoneId.Value.Text == tzid) return zone;
            }
            return null;
        }

        public List<iCalEvent> GetEventByDay(int year, int month, int day)
        {
            return GetEventByDay(year, month, day, null);
        }

        /// <summary>
        /// Every occurrence whose time from start to end meets the UTC day; one that starts and
        /// ends at once counts on the day it starts. Floating times are read in tzInfo (as UTC
        /// when it is null); dates are taken as they are.
        /// </summary>
        public List<iCalEvent> GetEventByDay(int year, int month, int day, TimeZoneInfo tzInfo)
        {
            var from = new DateTime(year, month, day);
            var to = from.AddDays(1);
            var ret = new List<iCalEvent>();
            foreach (var ev in Events)
            {
                if (ev.DateTimeStart == null) continue;
                // Occurrences come in ascending order, so the first one past the day ends the walk.
                foreach (var occurrence in ev)
                {
                    DateTime start = occurrence.GetStartUTC(tzInfo);
                    if (start >= to) break;
                    if (start >= from || occurrence.GetEndUTC(tzInfo) > from) ret.Add(occurrence);
                }
            }
            return ret;
        }

        public List<iCalToDo> GetToDoByDay(int year, int month, int day, bool includesNoDateEntry)
        {
            return GetToDoByDay(year, month, day, includesNoDateEntry, null);
        }

        /// <summary>
        /// Every occurrence due on the UTC day, read as in GetEventByDay, and with
        /// includesNoDateEntry the to dos that have no due date.
        /// </summary>
        public List<iCalToDo> GetToDoByDay(int year, int month, int day, bool includesNoDateEntry, TimeZoneInfo tzInfo)
        {
            var from = new DateTime(year, month, day);
            var to = from.AddDays(1);
            var ret = new List<iCalToDo>();
            foreach (var todo in ToDos)
            {
                if (todo.Due == null)
                {
                    if (includesNoDateEntry) ret.Add(todo);
                    continue;
                }
                foreach (var occurrence in todo)
                {
                    DateTime due = occurrence.Due.ToUTC(tzInfo).toSystemTime();
                    if (due >= to) break;
                    if (due >= from) ret.Add(occurrence);
                }
            }
            return ret;
        }
    }
}
