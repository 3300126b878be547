namespace iCalLibrary.Component
{
    /// <summary>
    /// Represents a memorandum for the specifuc period.
    /// </summary>
    public class iCalJournal : iCalEntry
    {
        #region Constructor
        /// <summary>
        /// Initialized the instance.
        /// </summary>
        public iCalJournal()
        {
        }
        #endregion
        /// <summary>
        /// Represents the iCalendar name.
        /// </summary>
        public new static string RepName = "vjournal";

    }
}
