/*
 * Runs one download as a console process and reports on standard output. Each result line printed
 * here ends with a comma and the IsNoNetworkAvailable flag.
 */
using Torritix.Services.SupportAssist.SupportAssistDownloadManager.CoreLib;
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Web.Script.Serialization;

namespace Torritix.Services.SupportAssist.SupportAssistDownloadManager
{
    internal class Program
    {
        public static void Main(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;            
            CoreLib.Constants.IsNoNetworkAvailable = false;
            IsFirstInstance();
            if (args != null && args.Length == 2)
            {
                // The literal null means no proxy. Otherwise the text before the first '|' is
                // Proxy JSON, and any '|' marks the proxy as user supplied.
                string proxyinfo = Console.ReadLine();
                if (proxyinfo != "null")
                {
                    SetProxy(proxyinfo.Split('|')[0]);
                    if (proxyinfo.Split('|').Count() > 1)
                    {
                        Constants.IsUserProxy = true;
                    }
                }
                
                DownloadManager downloadManager = new DownloadManager();
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                // Prints, for example, Success,False or UnknownError,True.
                Console.WriteLine(downloadManager.DownLoad(args[0], args[1])+","+ CoreLib.Constants.IsNoNetworkAvailable.ToString());
            }            
        }
        /// <summary>
        /// The exit code is 0 here as on every other path, so only the printed line shows failure.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {            
            ApplicationEventLogger.LogInfo("UnHandled Exception Occured " + e);
            Console.WriteLine("UnHandled Exception Occured,"+CoreLib.Constants.IsNoNetworkAvailable.ToString());            
            Environment.Exit(0);
        }        

        /// <summary>
        /// To Check is first instance
        /// </summary>
        private static void IsFirstInstance()
        {
            // Matches by name and skips the current process by Id; any other match exits before
            // downloading.
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName("SupportAssistDownloadManager");
            System.Diagnostics.Process currentProcess = System.Diagnostics.Process.GetCurrentProcess();
            foreach (System.Diagnostics.Process process in processes)
            {
                if (process.Id != currentProcess.Id)                
                { 
                    ApplicationEventLogger.LogInfo("Multiple Instance of Download Manager Running");
                    Console.WriteLine("Multiple instance running,"+CoreLib.Constants.IsNoNetworkAvailable.ToString());
                    Environment.Exit(0);
                }
            }            
        }

        private static void SetProxy(string proxy)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            CoreLib.Proxy proxyDetail = js.Deserialize<CoreLib.Proxy>(proxy);

            //// Checking If Proxy Server contains Encoded URL
            string proxyHost = proxyDetail.ProxyAddress;
            int proxyPort = proxyDetail.ProxyPort;
            // Example: Asia\ProxyUser gives domain Asia and user ProxyUser, while user@corp gives
            // user and corp.
            string userDomain = CoreLib.ExtensionUtility.GetProxyDomain(proxyDetail.ProxyUserName);
            string proxyUser = CoreLib.ExtensionUtility.GetProxyUserName(proxyDetail.ProxyUserName);
            System.Security.SecureString proxyPwd = CoreLib.ExtensionUtility.ToSecureString(proxyDetail.ProxySecretCode);
            
            NetworkCredential proxyCredential = null;
            // A null ProxySecretCode converts back to an empty string, so no credential is built.
            if (!string.IsNullOrEmpty(proxyUser) && !string.IsNullOrEmpty(CoreLib.ExtensionUtility.SecureStrToString(proxyPwd)))
            {
                proxyCredential = string.IsNullOrEmpty(userDomain) ? new NetworkCredential(proxyUser, CoreLib.ExtensionUtility.SecureStrToString(proxyPwd)) : new NetworkCredential(proxyUser, CoreLib.ExtensionUtility.SecureStrToString(proxyPwd), userDomain);
            }

            if (!proxyHost.StartsWith("http://"))
            {
                proxyHost = "http://" + proxyHost.ToDecodedString();
            }

            CoreLib.Constants.Proxy = new WebProxy(string.Format("{0}:{1}", proxyHost, proxyPort), false, null, proxyCredential);
        }
    }
}
