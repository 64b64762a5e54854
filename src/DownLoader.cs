using System;
using System.IO;
using System.Net;

namespace Torritix.Services.SupportAssist.SupportAssistDownloadManager
{
    /// <summary>
    /// class to handle download
    /// </summary>
    internal class DownLoader : IDisposable
    {
        #region Fields

        /// <summary>
        /// thread lock parameter object
        /// </summary>
        private static readonly object StopLock = new object();

        /// <summary>
        /// file stream 
        /// </summary>
        private readonly FileStream fileStream;

        /// <summary>
        /// Endpoint url of End..
        /// </summary>
        private readonly string url;

        /// <summary>
        /// Request of thread.
        /// </summary>
        private readonly HttpWebRequest req;

        /// <summary>
        /// response of thread.
        /// </summary>
        private readonly HttpWebResponse res;

        /// <summary>
        /// flag to stop download.
        /// </summary>
        private bool stop;

        #endregion
        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether to stop.
        /// </summary>
        internal bool Stop
        {
            get
            {
                lock (StopLock)
                {
                    return this.stop;
                }
            }

            set
            {
                lock (StopLock)
                {
                    this.stop = value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether is chunk download supported.
        /// </summary>
        internal bool IsChunkDownloadSupported
        {
            get
            {
                return this.res.Headers["Accept-Ranges"] == "bytes";
            }
        }

        /// <summary>
        /// Gets the content length.
        /// </summary>
        internal int ContentLength
        {
            get
            {
                return Convert.ToInt32(this.res.ContentLength);
            }
        }
        #endregion
        #region Constructor

        ///<sumary>
        /// Initializes a new instance of the <see cref="DownLoader" /> class. Contructor for Downloader.
        ///</sumary>
        ///<param name="url">url to be download Eg: http://localhost/MyDownloading/Hello.txt.</param>
        ///<param name="outputFile">Path Of output file Eg: c:\Server\Hello.txt.</param>
        internal DownLoader(string url, string outputFile)
        {
            this.url = url;
            this.req = (HttpWebRequest)WebRequest.Create(url);
            // 300000 milliseconds gives each call five minutes before it fails with a timeout
            // status.
            this.req.Timeout = 300000;

            if (CoreLib.Constants.Proxy != null)
            {
                // A configured proxy clears the no-network flag before the request is even tried;
                // a later failure sets it again.
                CoreLib.Constants.IsNoNetworkAvailable = false;
                //// Setting Proxy Here
                this.req.Proxy = CoreLib.Constants.Proxy;
            }

            // The first response is kept open for the whole download because its headers supply
            // the length and range support; Dispose closes it.
            this.res = (HttpWebResponse)this.req.GetResponse();
            // FileMode.Create truncates any existing file, so a failed run leaves a partial file
            // behind.
            try
            {
                this.fileStream = new FileStream(outputFile, FileMode.Create);
            }
            catch (Exception)
            {
                // Dispose is never called when construction fails, so the response is closed here.
                this.res.Close();
                throw;
            }
        }
        #endregion
        #region Methods

        /// <summary>
        /// Method to download stream based on segments.
        /// </summary>
        /// <param name="segment">Takes segment as input.</param>
        internal void DownloadStream(Segment segment)
        {
            try
            {
                // Allows at most three attempts per segment, counting the first; after that the
                // segment keeps its last failure state.
                if (segment.Retry > 2)
                {
                    return;
                }

                HttpWebRequest segmentRequest = (HttpWebRequest)HttpWebRequest.Create(this.url);
                // Raises the connection limit for this host to five; the limit applies to every
                // request sharing the service point.
                segmentRequest.ServicePoint.ConnectionLimit = 5;
                // Both ends are inclusive, so a range from 0 to 99 asks for 100 bytes.
                segmentRequest.AddRange(segment.StartPosition, segment.EndPosition);

                if (CoreLib.Constants.Proxy != null)
                {
                    CoreLib.Constants.IsNoNetworkAvailable = false;
                    //// Setting Proxy Here
                    segmentRequest.Proxy = CoreLib.Constants.Proxy;
                }

                using (HttpWebResponse segmentResponse = (HttpWebResponse)segmentRequest.GetResponse())
                {
                    segment.SegmentStream = segmentResponse.GetResponseStream();
                    // Each attempt writes from the segment's own start, so a retry after a partial
                    // write overwrites those bytes instead of appending them again.
                    this.fileStream.Position = segment.StartPosition;
                    this.WriteToFile(segment);
                    // A stop cuts the segment short, so it is not counted as downloaded.
                    segment.State = this.Stop ? WebExceptionStatus.RequestCanceled : WebExceptionStatus.Success;
                }

                CoreLib.Constants.IsNoNetworkAvailable = false;
            }
            catch (WebException ex)
            {
                ApplicationEventLogger.LogInfo(string.Format("DownLoad not successfull. Status: {0} Message: {1}", ex.Status, ex.Message));
                ex.Response?.Close();
                segment.State = ex.Status;
                // Only connect failures and timeouts are retried; any other web error leaves the
                // segment in its failed state at once.
                if (ex.Status == WebExceptionStatus.ConnectFailure || ex.Status == WebExceptionStatus.Timeout)
                {
                    segment.Retry++;
                    CoreLib.Constants.IsNoNetworkAvailable = true;
                    if (CoreLib.Constants.IsUserProxy)
                    {
                        // After a network failure a user-supplied proxy is dropped, so the retry
                        // goes out without it.
                        CoreLib.Constants.IsUserProxy = false;
                        //// Reset Proxy
                        CoreLib.Constants.Proxy = null;
                    }

                    // The logged count stops at 2 even when the retry limit has already been
                    // passed.
                    ApplicationEventLogger.LogInfo(string.Format("Timeout error for download. Retrying: {0}", segment.Retry > 2 ? 2 : segment.Retry));
                    // The retry is recursive and ends by the check at the top, so the depth is at
                    // most three calls.
                    this.DownloadStream(segment);
                }
            }
            catch (Exception ex)
            {
                segment.State = WebExceptionStatus.UnknownError;
                ApplicationEventLogger.LogError("DownLoad not successfull", ex);
            }
        }

        /// <summary>
        /// Method to write to file from stream.
        /// </summary>
        /// <param name="segment">Segment to be written according to stream.</param>
        private void WriteToFile(Segment segment)
        {
            byte[] bytes = new byte[1024 * 100];
            
            int bytesRead = 0;
            // A buffer of 102400 bytes is read until the stream reports end of data.
            while ((bytesRead = segment.SegmentStream.Read(bytes, 0, bytes.Length)) > 0)
            {
                // The stop flag is checked only after a read, so one buffer can be read and
                // dropped before the loop ends.
                if (this.Stop)
                {
                    break;
                }

                this.fileStream.Write(bytes, 0, bytesRead);
            }
        }

        /// <summary>
        /// Method to dispose all instances.
        /// </summary>
        public void Dispose()
        {
            // The response is closed before the file, and neither is null-checked, so Dispose
            // assumes construction finished.
            this.res.Close();
            this.fileStream.Close();
        }

        #endregion
    }
}
