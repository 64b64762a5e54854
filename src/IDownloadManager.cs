using System.Net;

namespace Torritix.Services.SupportAssist.SupportAssistDownloadManager
{
    /// <summary>
    /// IDownloadManager Interface
    /// </summary>
    public interface IDownloadManager
    {
        /// <summary>
        /// Method to down a file with help of download file method.
        /// </summary>
        /// <param name="url">url to be download.</param>
        /// <param name="outputFile">outputfile of the file.</param>
        /// <returns>DownLoad Status of WebException.</returns>
        WebExceptionStatus DownLoad(string url, string outputFile);

        /// <summary>
        /// Stops the download.
        /// </summary>
        void StopDownload();

        /// <summary>
        /// Retries the download.
        /// </summary>
        void RetryDownload();
    }
}
