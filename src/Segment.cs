using System.IO;
using System.Net;

namespace Torritix.Services.SupportAssist.SupportAssistDownloadManager
{
    /// <summary>
    /// Segment class
    /// </summary>
    public class Segment
    {
        /// <summary>
        /// Gets or sets the start position
        /// </summary>
        public int StartPosition { get; set; }

        /// <summary>
        /// Gets or sets the end position
        /// </summary>
        public int EndPosition { get; set; }

        /// <summary>
        /// Gets or sets the segment stream
        /// </summary>
        public Stream SegmentStream { get; set; }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        public WebExceptionStatus State { get; set; }

        /// <summary>
        /// Gets or sets the try count
        /// </summary>
        public int Retry { get; set; }

        /// <summary>
        /// Gets or sets the message
        /// </summary>
        public string Message { get; set; }
    }
}
