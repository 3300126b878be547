namespace shared_base
{

    using System;

    /// <summary>
    /// Code that uses Callable should implement this interface.
    /// </summary>
    public interface DownloadCallback
    {
        /// <summary>
        /// The error text and the HTTP status code of the download arrive together in this one
        /// call.
        /// </summary>
        void downloadComplete(String errorMessage, int httpStatusCode);
    }
}
