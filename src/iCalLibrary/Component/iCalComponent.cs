namespace iCalLibrary.Component
{
    /// <summary>
    /// Base of all components. The parser hands each property line to the matching
    /// Set...Property function; here they do nothing, so a component ignores what it does not own.
    /// </summary>
    public class iCalComponent
    {
        /// <summary>
        /// Represents the iCalendar name, lower-cased as in BEGIN and END lines.
        /// </summary>
        public static string RepName = string.Empty;
        /// <summary>
        /// The component this one is nested in; null for the root of a parse.
        /// </summary>
        public iCalComponent Parent;

        public iCalComponent()
        {
        }

        /// <summary>
        /// Called when a nested component ends. Children are dropped unless a subclass keeps them.
        /// </summary>
        public virtual void AddChild(iCalComponent child)
        {
        }

        public virtual void SetTimeZoneIdentifierProperty(iCalLineContent content) { }
        public virtual void SetTimeZoneOffsetToProperty(iCalLineContent content) { }
        public virtual void SetDateTimeStartProperty(iCalLineContent content) { }
        public virtual void SetDateTimeEndProperty(iCalLineContent content) { }
        public virtual void SetDueProperty(iCalLineContent content) { }
        public virtual void SetDurationProperty(iCalLineContent content) { }
        public virtual void SetRecurrenceRuleProperty(iCalLineContent content) { }
        public virtual void SetRecurrenceDateProperty(iCalLineContent content) { }
        public virtual void SetSummaryProperty(iCalLineContent content) { }
        public virtual void SetDescriptionProperty(iCalLineContent content) { }
        public virtual void SetLocationProperty(iCalLineContent content) { }
    }
}
