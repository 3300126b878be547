namespace shared_base
{
    /// <summary>
    /// One reminder: when it is due (epoch milliseconds) and the text it shows.
    /// </summary>
    public class Notification
    {
        public long Abstime { get; set; }
        public string Message { get; set; }
    }
}
