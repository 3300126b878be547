namespace shared_base
{
    /// <summary>
    /// Class to check if some activity has been cancelled
    /// </summary>
    public interface CancelCallback
    {

    	void cancelRequested();

        /// <summary>
        /// Gives the text that goes with the cancellation request in cancelRequested.
        /// </summary>
        string cancelMessage();  
    }
}
