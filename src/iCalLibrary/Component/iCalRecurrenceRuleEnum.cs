using System;
using System.Collections;
using System.Collections.Generic;
using iCalLibrary.DataType;
using iCalLibrary.Property;

namespace iCalLibrary.Component
{
    /// <summary>
    /// Enumerator for the dates a recurrence rule gives after its start, in ascending order. The
    /// start itself is not yielded but counts toward COUNT. With no rule, no start or a frequency
    /// below DAILY it yields nothing.
    /// </summary>
    public class iCalRecurrenceRuleEnum : IEnumerator<iCalDateTimeStart>
    {
        iCalDateTimeStart start;
        iCalRecurrence rule;
        IEnumerator<DateTime> dates;

        public iCalRecurrenceRuleEnum(iCalDateTimeStart start, iCalRecurrenceRule rrule)
        {
            this.start = start;
            if (rrule != null) rule = rrule.Value;
            Reset();
        }

        object IEnumerator.Current { get { return this.Current; } }

        public iCalDateTimeStart Current { get; set; }

        /// <summary>
        /// Each date comes as a copy of the start property (same TZID, same owner) with the new value.
        /// </summary>
        public bool MoveNext()
        {
            if (dates == null || !dates.MoveNext()) return false;
            Current = (iCalDateTimeStart)start.Clone();
            Current.Value = start.Value.Add(dates.Current - start.Value.toSystemTime());
            return true;
        }

        public void Reset()
        {
            dates = null;
            if (start != null && start.Value.Date != null && rule != null && rule.Freq >= iCalRecurrence.FrequencyType.Daily)
                dates = Dates().GetEnumerator();
        }

        public void Dispose()
        {
        }

        IEnumerable<DateTime> Dates()
        {
            DateTime first = start.Value.toSystemTime();
            DateTime until = rule.Until != null ? rule.Until.toSystemTime() : DateTime.MaxValue;
            int count = 1;
            // Period by period (a day, a week from WKST, a month or a year), INTERVAL periods apart.
            DateTime period = first.Date;
            if (rule.Freq == iCalRecurrence.FrequencyType.Weekly) period = period.AddDays(-((7 + period.DayOfWeek - rule.WeekStart) % 7));
            if (rule.Freq == iCalRecurrence.FrequencyType.Monthly) period = period.AddDays(1 - period.Day);
            if (rule.Freq == iCalRecurrence.FrequencyType.Yearly) period = period.AddDays(1 - period.DayOfYear);
            // The year limit ends rules that never match, such as the 30th of February.
            while (period.Year < 9000)
            {
                foreach (DateTime day in Days(period, first))
                {
                    DateTime date = day + first.TimeOfDay;
                    if (date <= first) continue;
                    if (date > until || (rule.Count > 0 && count >= rule.Count)) yield break;
                    count++;
                    yield return date;
                }
                if (rule.Freq == iCalRecurrence.FrequencyType.Daily) period = period.AddDays(rule.Interval);
                else if (rule.Freq == iCalRecurrence.FrequencyType.Weekly) period = period.AddDays(7 * rule.Interval);
                else if (rule.Freq == iCalRecurrence.FrequencyType.Monthly) period = period.AddMonths(rule.Interval);
                else period = period.AddYears(rule.Interval);
            }
        }

        /// <summary>
        /// The days of one period the rule selects, in order.
        /// </summary>
        SortedSet<DateTime> Days(DateTime period, DateTime first)
        {
            var ret = new SortedSet<DateTime>();
            if (rule.Freq == iCalRecurrence.FrequencyType.Daily)
            {
                ret.Add(period);
            }
            else if (rule.Freq == iCalRecurrence.FrequencyType.Weekly)
            {
                // BYDAY ordinals mean nothing within a week; without BYDAY the start's weekday.
                for (int i = 0; i < 7; i++)
                {
                    DateTime day = period.AddDays(i);
                    if (rule.ByDay.Count == 0 ? day.DayOfWeek == first.DayOfWeek : rule.ByDay.Exists(d => d.DayOfWeek == day.DayOfWeek))
                        ret.Add(day);
                }
            }
            else if (rule.Freq == iCalRecurrence.FrequencyType.Monthly)
            {
                DaysOfMonth(ret, period.Year, period.Month, first, false);
            }
            else
            {
                // Without BYMONTH an ordinal BYDAY such as "20MO" counts through the whole year.
                bool yearWide = rule.ByMonth.Count == 0;
                var months = new List<int>(rule.ByMonth);
                if (yearWide && rule.ByDay.Count == 0 && rule.ByMonthDay.Count == 0) months.Add(first.Month);
                else if (yearWide) for (int m = 1; m <= 12; m++) months.Add(m);
                foreach (int m in months) DaysOfMonth(ret, period.Year, m, first, yearWide);
                foreach (var d in rule.ByDay)
                {
                    iCalDate date = yearWide && d.NumOfWeek != 0 ? d.GetFirstDate(period.Year) : null;
                    if (date != null) ret.Add(date.toSystemTime());
                }
            }
            ret.RemoveWhere(day => (rule.ByMonth.Count > 0 && !rule.ByMonth.Contains(day.Month))
                || (rule.ByMonthDay.Count > 0 && !rule.ByMonthDay.Exists(n => n == day.Day || n == day.Day - DateTime.DaysInMonth(day.Year, day.Month) - 1))
                || (rule.Freq == iCalRecurrence.FrequencyType.Daily && rule.ByDay.Count > 0 && !rule.ByDay.Exists(d => d.DayOfWeek == day.DayOfWeek)));
            return ret;
        }

        /// <summary>
        /// Adds the days of one month: by BYDAY (an ordinal through GetFirstDate, unless it counts
        /// through the year), else every day for BYMONTHDAY to filter, else the start's day.
        /// </summary>
        void DaysOfMonth(SortedSet<DateTime> ret, int year, int month, DateTime first, bool yearWide)
        {
            int dim = DateTime.DaysInMonth(year, month);
            foreach (var d in rule.ByDay)
            {
                if (d.NumOfWeek == 0)
                {
                    for (int i = 1; i <= dim; i++)
                        if (new DateTime(year, month, i).DayOfWeek == d.DayOfWeek) ret.Add(new DateTime(year, month, i));
                }
                else if (!yearWide)
                {
                    iCalDate date = d.GetFirstDate(year, month);
                    if (date != null) ret.Add(date.toSystemTime());
                }
            }
            if (rule.ByDay.Count > 0) return;
            if (rule.ByMonthDay.Count > 0)
            {
                for (int i = 1; i <= dim; i++) ret.Add(new DateTime(year, month, i));
            }
            else if (first.Day <= dim)
            {
                ret.Add(new DateTime(year, month, first.Day));
            }
        }
    }
}
