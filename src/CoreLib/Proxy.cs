namespace Torritix.Services.SupportAssist.SupportAssistDownloadManager.CoreLib
{
    /// <summary>
    /// The Configuration.
    /// </summary>
    [System.Serializable]
    public class Proxy
    { 
        /// <summary>
        /// Gets or sets the ProxyAddress
        /// </summary>
        public string ProxyAddress { get; set; }

        /// <summary>
        /// Gets or sets the ProxyDomain.
        /// </summary>
        public string ProxyDomain { get; set; }

        /// <summary>
        /// Gets or sets the ProxyUserName
        /// </summary>
        public string ProxyUserName { get; set; }

        /// <summary>
        /// Gets or sets the Proxy secret code
        /// </summary>
        public string ProxySecretCode { get; set; }

        /// <summary>
        /// Gets or sets the ProxyPort
        /// </summary>
        public int ProxyPort { get; set; }

        /// <summary>
        /// Gets or sets the IsAuthenticationRequired
        /// </summary>
        public bool IsAuthenticationRequired { get; set; }              
    }
}
