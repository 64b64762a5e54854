using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Security;
using System.Web;
using System.Web.Script.Serialization;
using System.Collections.Generic;

namespace Torritix.Services.SupportAssist.SupportAssistDownloadManager.CoreLib
{
    /// <summary>
    /// Extension Utility class
    /// </summary>
    public static class ExtensionUtility
    {
        /// <summary>
        /// URL Encoded string.
        /// </summary>
        /// <param name="encodedString">Encoded URL</param>
        /// <returns>Decoded URL</returns>
        public static string ToDecodedString(this string encodedString)
        {
            try
            {
                // Null and empty input are returned unchanged; a failed decode is logged and
                // returns the input as it was.
                return string.IsNullOrEmpty(encodedString) ? encodedString : HttpUtility.UrlDecode(encodedString);
            }
            catch (Exception ex)
            {
                ApplicationEventLogger.LogError("Error occured while ToDecodedString", ex);
            }

            return encodedString;
        }
        /// <summary>
        /// Copy files from source to destination dir
        /// </summary>
        /// <param name="sourceDirName">Source Directory</param>
        /// <param name="destDirName">Destination Directory</param>
        /// <param name="copySubDirs">Indicate sub directory is included</param>
        /// <returns></returns>
        public static bool DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            try
            {
                // If the source directory does not exist, throw an exception.
                if (!dir.Exists)
                {
                    // Thrown inside the try, so a missing source is logged and reported as false
                    // rather than raised.
                    throw new DirectoryNotFoundException(
                        "Source directory does not exist or could not be found: " + sourceDirName);
                }

                DirectoryInfo[] dirs = dir.GetDirectories();

                // If the destination directory does not exist, create it.
                if (!Directory.Exists(destDirName))
                {
                    Directory.CreateDirectory(destDirName);
                }

                // Get the file contents of the directory to copy.
                FileInfo[] files = dir.GetFiles();

                foreach (FileInfo file in files)
                {
                    // Create the path to the new copy of the file.
                    string temppath = System.IO.Path.Combine(destDirName, file.Name);

                    // Copy the file.
                    file.CopyTo(temppath, false);
                }

                // If copySubDirs is true, copy the subdirectories.
                if (copySubDirs)
                {
                    foreach (DirectoryInfo subdir in dirs)
                    {
                        // Create the subdirectory.
                        string temppath = System.IO.Path.Combine(destDirName, subdir.Name);

                        // copy subdirectoreies.
                        if (!DirectoryCopy(subdir.FullName, temppath, copySubDirs))
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                ApplicationEventLogger.LogError("Error occured while DirectoryCopy", ex);
            }

            return false;
        }
        /// <summary>
        /// SecureString to String.
        /// </summary>
        /// <param name="secureStr">SecureString to convert.</param>
        /// <returns>Return string</returns>
        public static string SecureStrToString(this SecureString secureStr)
        {
            if (secureStr == null)
            {
                return string.Empty;
            }

            // The BSTR holds the plain text in unmanaged memory and is zeroed before release,
            // though the returned string is still an ordinary managed string.
            IntPtr bstr = Marshal.SecureStringToBSTR(secureStr);
            string str = Marshal.PtrToStringBSTR(bstr);

            Marshal.ZeroFreeBSTR(bstr);

            return str;
        }

        /// <summary>
        /// To Convert String To Secure String
        /// </summary>
        /// <param name="str">string to convert</param>
        /// <returns>Return SecureString</returns>
        public static SecureString ToSecureString(this string str)
        {
            // Null or empty input gives null rather than an empty SecureString; SecureStrToString
            // turns null back into an empty string.
            if (string.IsNullOrEmpty(str))
            {
                return null;
            }

            SecureString secureStr = new SecureString();
            foreach (char item in str)
            {
                secureStr.AppendChar(item);
            }

            return secureStr;
        }

        /// <summary>
        /// Get User Name from Proxy UserName
        /// </summary>
        /// <param name="userName">ProxyUserName Eg: Asia\ProxyUser</param>
        /// <returns>Return UserName Eg: ProxyUser</returns>
        public static string GetProxyUserName(string userName)
        {
            if (!string.IsNullOrEmpty(userName))
            {
                if (userName.Contains("\\") && userName.Split('\\').Length > 1)
                {
                    return userName.Split('\\')[1];
                }
                else if (userName.Contains("@") && userName.Split('@').Length > 0)
                {
                    return userName.Split('@')[0];
                }
            }

            return userName;
        }

        /// <summary>
        /// Get Domain Name from Proxy UserName
        /// </summary>
        /// <param name="userName">Proxy UserName Eg:Asia\ProxyUser</param>
        /// <returns>Return Domain Name Eg: Asia</returns>
        public static string GetProxyDomain(string userName)
        {
            if (!string.IsNullOrEmpty(userName))
            {
                if (userName.Contains("\\") && userName.Split('\\').Length > 0)
                {
                    return userName.Split('\\')[0];
                }
                else if (userName.Contains("@") && userName.Split('@').Length > 1)
                {
                    return userName.Split('@')[1];
                }
            }

            return string.Empty;
        }

    }
}
