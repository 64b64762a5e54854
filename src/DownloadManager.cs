/*
 * Downloads one URL into a local file as byte-range segments and returns a WebExceptionStatus.
 * DownLoad first builds a DownLoader, whose whole-file probe response supplies the length and
 * range support. DetermineSegment cuts that length into consecutive ranges. Each range is then
 * fetched in order through DownloadStream, and the first one that fails stops the run.
 * StopDownload sets, and RetryDownload clears, both the locked stopDownload flag checked between
 * segments and the downloader's Stop flag checked inside each write loop. Network failures are
 * reported through Constants.IsNoNetworkAvailable, not through the returned status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace Torritix.Services.SupportAssist.SupportAssistDownloadManager
{
    /// <summary>
    /// Download Manager Class for providing Download Utility
    /// </summary>
    public class DownloadManager : IDownloadManager
    {
        #region Fields

        /// <summary>
        /// List of segments to be downloaded.
        /// </summary>
        private List<Segment> segments;

        /// <summary>
        /// Download Handler..
        /// </summary>
        private DownLoader downLoader;

        /// <summary>
        /// Start Position of File
        /// </summary>
        private int startPosition;

        /// <summary>
        /// End Position of File.
        /// </summary>
        private int endPosition;

        /// <summary>
        /// Flag for user Stop.
        /// </summary>
        private bool stop;
        #endregion             
        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether stop download is aborted.
        /// </summary>
        private bool stopDownload
        {
            get
            {
                // Guarded by the static StopLock, so a flag set on one thread is seen by the
                // segment loop on another.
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
        #endregion
        #region Methods

        /// <summary>
        /// Main Download Method.
        /// </summary>
        /// <param name="url">URL Parameter.</param>
        /// <param name="outputFile">output file.</param>
        /// <returns> webexception if there is.</returns>
        public WebExceptionStatus DownLoad(string url, string outputFile)
        {
            // Stays Success when every segment succeeds or when there are no segments at all.
            WebExceptionStatus downloadStatus = WebExceptionStatus.Success;
            try
            {
                ApplicationEventLogger.LogInfo("Starting Download of : " + url);
                try
                {
                    // The constructor sends a GET for the whole URL and creates or truncates the
                    // output file. It keeps that response open until Dispose.
                    this.downLoader = new DownLoader(url, outputFile);                    
                }
                catch (WebException ex)
                {
                    // Only a connect failure or timeout through a user-supplied proxy gets a
                    // second try, made without a proxy; other WebExceptions go to the outer catch.
                    if (ex.Status == WebExceptionStatus.ConnectFailure || ex.Status == WebExceptionStatus.Timeout)
                    {
                        ApplicationEventLogger.LogInfo("Network Failure Status in DownLoader method :" + ex.Status);
                        CoreLib.Constants.IsNoNetworkAvailable = true;
                        if (CoreLib.Constants.IsUserProxy)
                        {
                            CoreLib.Constants.IsUserProxy = false;
                            //// Reset Proxy
                            CoreLib.Constants.Proxy = null;
                            // If this second construction throws, the finally block finds null
                            // instead of an instance left from an earlier DownLoad call.
                            this.downLoader = null;
                            this.downLoader = new DownLoader(url, outputFile);
                        }
                        else
                        {                            
                            throw ex;
                        }
                       
                    }
                    else
                    {
                        throw ex;
                    }                    
                }

                if (this.downLoader != null)
                {
                    //// first get the file details.               
                    this.DetermineSegment();

                    //// now start downloading.
                    int segmentCount = 1;
                    // Example: with 4 segments the loop prints 25, 50, 75 and 100.
                    double progress = 100d / segments.Count;
                    foreach (Segment segment in segments)
                    {
                        if (this.stopDownload)
                        {
                            ApplicationEventLogger.LogInfo("User Aborted Download.....");
                            // The finally block still runs, closing the probe response and output
                            // file on cancel.
                            return downloadStatus = WebExceptionStatus.RequestCanceled;
                        }

                        this.downLoader.DownloadStream(segment);
                        // Any failed segment ends the whole download, since the file would lack its
                        // bytes; a segment cut short by a stop ends it as cancelled.
                        if (segment.State != WebExceptionStatus.Success)
                        {
                            return downloadStatus = segment.State == WebExceptionStatus.RequestCanceled ? segment.State : WebExceptionStatus.UnknownError;
                        }

                        Console.WriteLine(Math.Ceiling(segmentCount * progress));
                        segmentCount++;
                    }
                }
            }
            catch (Exception exc)
            {
                // Every exception ends as UnknownError. This block only chooses the log text and
                // closes any response. On a connect failure or timeout it also sets
                // IsNoNetworkAvailable and drops a user-supplied proxy for later requests in this
                // process.
                if (exc is WebException)
                {
                    WebException web = (WebException)exc;
                    HttpWebResponse resp = (HttpWebResponse)web.Response;
                    if (resp != null)
                    {
                        if (resp.StatusCode == HttpStatusCode.NotFound)
                        {
                            ApplicationEventLogger.LogInfo("Download failed as file not found");
                        }
                        else
                        {
                            ApplicationEventLogger.LogInfo("some Error occurred while downloading :" + exc.Message);
                        }

                        resp.Close();
                    }

                    if (web.Status == WebExceptionStatus.ConnectFailure || web.Status == WebExceptionStatus.Timeout)
                    {
                        ApplicationEventLogger.LogInfo("Network Failure Status :" + web.Status);
                        CoreLib.Constants.IsNoNetworkAvailable = true;
                        if (CoreLib.Constants.IsUserProxy)
                        {
                            CoreLib.Constants.IsUserProxy = false;
                            //// Reset Proxy
                            CoreLib.Constants.Proxy = null;
                        }
                    }
                    else
                    {
                        ApplicationEventLogger.LogInfo("some Error occurred while downloading :" + exc.Message);
                    }
                }
                else
                {
                    ApplicationEventLogger.LogInfo("some Error occurred while downloading :" + exc.Message);
                }

                downloadStatus = WebExceptionStatus.UnknownError;
            }
            finally
            {
                // Runs on every exit, including the early returns inside the loop.
                if(this.downLoader != null)
                {
                    this.downLoader.Dispose();
                }
            }

            return downloadStatus;
        }

        /// <summary>
        /// Stop the download.
        /// </summary>
        public void StopDownload()
        {
            this.stopDownload = true;
            // Before DownLoad has built the downloader the flag alone stops it at the first segment.
            if (this.downLoader != null)
            {
                this.downLoader.Stop = true;
            }
        }

        /// <summary>
        /// retry the download.
        /// </summary>
        public void RetryDownload()
        {
            // Only clears the flags and starts no transfer, so fetching again takes a new DownLoad
            // call, which recreates the output file.
            this.stopDownload = false;
            if (this.downLoader != null)
            {
                this.downLoader.Stop = false;
            }
        }

        /// <summary>
        /// make segments to download.
        /// </summary>
        private void DetermineSegment()
        {
            // Example: 7,000,000 bytes is under 15 MiB, so buffer is 3,072,000, giving 2 full
            // segments and a remainder of 856,000. A length of zero gives no segments, and
            // DownLoad returns Success with an empty file.
            int buffer = this.DetermineSegmentDefaultSize(this.downLoader.ContentLength);

            int segmentCount = this.downLoader.ContentLength / buffer;
            int fractionSize = this.downLoader.ContentLength % buffer;
            this.startPosition = 0;
            // Range ends are inclusive, so a full segment ends one byte before the buffer size.
            this.endPosition = buffer - 1;

            this.segments = new List<Segment>();
            // Without an Accept-Ranges: bytes header, the whole file is one segment from 0 to
            // ContentLength.
            if (!this.downLoader.IsChunkDownloadSupported)
            {
                segmentCount = 1;
                fractionSize = 0;
                this.endPosition = this.downLoader.ContentLength;
            }

            for (long i = 0; i < segmentCount; i++)
            {
                Segment seg = new Segment
                {
                    StartPosition = startPosition,
                    EndPosition = endPosition
                };

                this.segments.Add(seg);
                // Keeps ranges contiguous: the next starts right after this one and ends buffer
                // bytes later.
                this.startPosition = endPosition + 1;
                this.endPosition = endPosition + buffer;
            }

            // In the 7,000,000-byte example this segment runs from 6,144,000 to 6,144,000 +
            // 856,000 = 7,000,000.
            if (fractionSize > 0)
            {
                Segment seg = new Segment
                {
                    StartPosition = startPosition,
                    EndPosition = startPosition + fractionSize
                };

                this.segments.Add(seg);
            }
        }

        /// <summary>
        /// To determine segment based on content length.
        /// </summary>
        /// <param name="contentLength"> The content Length Of File</param>
        /// <returns>integer segment size</returns>
        private int DetermineSegmentDefaultSize(int contentLength)
        {
            // Example: a 20 MiB file gets 5 MiB segments, so 4 of them.
            int segmentSize = 1024 * 300 * 10;
            if (contentLength >= (50 * 1024 * 1024))
            {
                segmentSize = 1024 * 1024 * 10;
            }
            else if (contentLength >= (15 * 1024 * 1024))
            {
                segmentSize = 1024 * 1024 * 5;
            }
            else
            {
                segmentSize = 1024 * 300 * 10;
            }

            return segmentSize;
        }
        #endregion
        /// <summary>
        /// Static, so one lock serves every DownloadManager instance; DownLoader uses its own lock
        /// for Stop.
        /// </summary>
        private static readonly object StopLock = new object();
    }
}
