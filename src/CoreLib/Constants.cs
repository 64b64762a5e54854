using System.Net;
using System.Security;

namespace Torritix.Services.SupportAssist.SupportAssistDownloadManager.CoreLib
{
    /// <summary>
    /// Constant Class
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Represents whether there is no network connection available.
        /// </summary>
        public static bool IsNoNetworkAvailable { get; set; }

        /// <summary>
        /// Gets or sets the web proxy
        /// </summary>
        public static WebProxy Proxy { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether user is provided proxy.
        /// </summary>
        public static bool IsUserProxy { get; set; }

        /// <summary>
        /// File transfer path.
        /// </summary>
        public static string ftpServerPath = string.Empty;

        /// <summary>
        /// Installer Log Path
        /// </summary>
        public static string LogFilePath = "C:\\Windows\\Temp\\SupportAssistAgent\\Installer.txt";
    }
}
