using System;
using System.Collections;
using System.Collections.Generic;
using iCalLibrary.Property;

namespace iCalLibrary.Component
{
    /// <summary>
    /// Enumerator for a to do, which will calclates recurring dates.
    /// </summary>
    public class iCalToDoEnum : IEnumerator<iCalToDo>
    {
        /// <summary>
        /// Original to do to calculate.
        /// </summary>
        iCalToDo Original;
        /// <summary>
        /// Indicates whether the enumerator for RDate is initialized.
        /// </summary>
        bool rdatesEnumValid;
        /// <summary>
        /// Enumerator for RDates. Which will order by the date time.
        /// </summary>
        IEnumerator<iCalDateTimeStart> rdatesEnum;
        /// <summary>
        /// Current DateTime in RDates.
        /// </summary>
        iCalDateTimeStart rdatesDate = null;

        /// <summary>
        /// Indicates whether the enumerator for RRule is initialized.
        /// </summary>
        bool rrulesEnumValid;
        /// <summary>
        /// Enumerator for RRules.
        /// </summary>
        IEnumerator<iCalDateTimeStart> rrulesEnum;
        /// <summary>
        /// Current DateTime in RRule
        /// </summary>
        iCalDateTimeStart rrulesDate = null;

        /// <summary>
        /// Indicates whether the operation is first call of MoveNext function.
        /// </summary>
        bool first = true;

        /// <summary>
        /// Initialized the enumerator for calculating original to do.
        /// </summary>
        /// <param name="Original">Original to do to calculate.</param>
        public iCalToDoEnum(iCalToDo Original)
        {
            // Occurrences are built from this to do: first the to do itself, then one per merged
            // RDate or rule date.
            this.Original = Original;
        }

        object IEnumerator.Current { get { return this.Current; } }

        iCalToDo IEnumerator<iCalToDo>.Current { get { return this.Current; } }

        public iCalToDo Current { get; set; }

        /// <summary>
        /// Moves to the next value.
        /// </summary>
        /// <returns>Indicates whether the operation succeeded.</returns>
        public bool MoveNext()
        {
            // The first value is always a clone of the to do itself. Its Original link lets a
            // caller get from any yielded item back to the source to do.
            if (first)
            {
                first = false;
                iCalToDo returnToDo = (iCalToDo)Original.Clone();
                returnToDo.Original = Original;
                this.Current = returnToDo;
                return true;
            }
            iCalDateTimeStart rdate = nextRDate();
            // Null means both the RDate list and the rule are used up, so enumeration ends.
            if (rdate == null) return false;
            this.Current = Original.RecalcFromStartTime(rdate);
            return true;
        }

        private iCalDateTimeStart nextRDate()
        {
            // Both sources are created on the second MoveNext. After Reset clears the flags they
            // are created again.
            if (!rdatesEnumValid)
            {
                rdatesEnum = Original.GetSortedRecurrenceDateTimes().GetEnumerator();
                rdatesEnumValid = true;
            }
            if (!rrulesEnumValid)
            {
                rrulesEnum = new iCalRecurrenceRuleEnum(Original.DateTimeStart, Original.RRule);
                rrulesEnumValid = true;
            }

            iCalDateTimeStart result = null;
            // Each source holds at most one pending date. Only the one returned (and an equal rule
            // date) is cleared, so the other waits to be compared again on the next call. The output
            // is in time order only if both sources give ascending dates.
            if (rdatesDate == null)
            {
                if (rdatesEnum.MoveNext())
                    rdatesDate = rdatesEnum.Current;
            }
            if (rrulesDate == null)
            {
                if (rrulesEnum.MoveNext())
                    rrulesDate = rrulesEnum.Current;
            }
            if (rdatesDate == null)
            {
                result = rrulesDate;
                rrulesDate = null;
            }
            else if (rrulesDate == null)
            {
                result = rdatesDate;
                rdatesDate = null;
            }
            else if (rrulesDate < rdatesDate)
            {
                result = rrulesDate;
                rrulesDate = null;
            }
            else
            {
                // On equal dates the RDate is returned and the same rule date is dropped with it, so
                // that date is yielded once.
                if (!(rdatesDate < rrulesDate)) rrulesDate = null;
                result = rdatesDate;
                rdatesDate = null;
            }
            return result;
        }

        /// <summary>
        /// Initialized the enumerater.
        /// </summary>
        public void Reset()
        {
            first = true;
            rdatesEnumValid = false;
            rrulesEnumValid = false;
            rdatesDate = null;
            rrulesDate = null;
        }

        public void Dispose()
        {
            if (rdatesEnumValid) rdatesEnum.Dispose();
        }
    }
}
