namespace iCalLibrary.Component
{
    /// <summary>
    /// Represents a component about free/busy time.
    /// </summary>
    public class iCalFreeBusy : iCalComponent
    {
        #region Constructor
        /// <summary>
        /// Initialized the instance.
        /// </summary>
        public iCalFreeBusy()
        {
        }
        #endregion
        /// <summary>
        /// Represents the iCalendar name.
        /// </summary>
        public new static string RepName = "vfreebusy";
    }
}
