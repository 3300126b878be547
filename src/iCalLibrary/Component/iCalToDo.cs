using System.Collections;
using System.Collections.Generic;
using iCalLibrary.Property;

namespace iCalLibrary.Component
{
    /// <summary>
    /// Represents a to do. Enumerating it gives its occurrences, the to do itself first.
    /// </summary>
    public class iCalToDo : iCalEntry, IEnumerable<iCalToDo>
    {
        /// <summary>
        /// Represents the iCalendar name.
        /// </summary>
        public new static string RepName = "vtodo";
        public iCalDateTimeDue Due;

        #region Constructor
        public iCalToDo()
        {
        }
        #endregion
        #region Override function
        public override void SetDueProperty(iCalLineContent content)
        {
            Due = new iCalDateTimeDue(content, this);
        }
        #endregion

        /// <summary>
        /// The occurrence that starts at start: a copy whose DUE moves along with it.
        /// </summary>
        public iCalToDo RecalcFromStartTime(iCalDateTimeStart start)
        {
            var ret = (iCalToDo)Clone();
            ret.Original = this;
            ret.Due = (iCalDateTimeDue)MoveWithStart(Due, start);
            ret.DateTimeStart = start;
            return ret;
        }

        public IEnumerator<iCalToDo> GetEnumerator()
        {
            return new iCalToDoEnum(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
