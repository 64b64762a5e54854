/*
 * Runs the download program end to end as a separate mono process against a local FileServer,
 * feeding it one line on standard input and comparing the lines it prints and the file it writes
 * with the served bytes. Separate tests cover segmented and single-piece downloads, a download
 * through an authenticating proxy, failure statuses with their event-log entries, and stopping and
 * retrying a DownloadManager in process. Each served body comes from MakeData with a fixed seed,
 * so the expected bytes and the served bytes are the same.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistDownloadManager.Tests
{
    public class DownloadTests
    {
        /// <summary>
        /// 7000 KB: two full segments of 3072000 bytes and a remainder.
        /// </summary>
        private static readonly byte[] Data = MakeData(7000 * 1024);

        /// <summary>
        /// The test expects one line before the final status line for each ranged request, so the
        /// server's count must equal printed.Length - 1. 7000 KB is 7168000 bytes, which splits as
        /// 3072000 + 3072000 + 1024000 for three ranged requests, while 3072001 bytes gives two.
        /// </summary>
        [Theory]
        [InlineData(7000 * 1024, new[] { "34", "67", "100", "Success,False" })]
        // One byte more than a whole segment: the last segment holds that byte alone.
        [InlineData(3072001, new[] { "50", "100", "Success,False" })]
        public void ProgramDownloadsInOrderedSegments(int length, string[] printed)
        {
            byte[] data = MakeData(length);
            using (FileServer server = new FileServer(data, true))
            {
                string file = Path.GetTempFileName();
                // The line "null" is a JSON null, passed where the proxy test passes a settings
                // object.
                Assert.Equal(printed, Run("null", server.Url, file, null));
                Assert.Equal(data, File.ReadAllBytes(file));
                Assert.Equal(printed.Length - 1, server.RangedRequests);
            }
        }

        [Fact]
        public void ProgramDownloadsInOnePieceWithoutRangeSupport()
        {
            using (FileServer server = new FileServer(Data, false))
            {
                string file = Path.GetTempFileName();
                // The server ignores Range headers here and answers each request with the whole
                // file and status 200, so only "100" and the status are expected.
                Assert.Equal(new[] { "100", "Success,False" }, Run("null", server.Url, file, null));
                Assert.Equal(Data, File.ReadAllBytes(file));
            }
        }

        [Fact]
        public void ProgramDownloadsThroughTheProxyFromStandardInput()
        {
            using (FileServer proxy = new FileServer(Data, true, true))
            {
                string file = Path.GetTempFileName();
                // The doubled backslashes leave Asia\\puser in the JSON text, which decodes to
                // Asia\puser, so the proxy sees Asia\puser:pw in the Basic credentials.
                string json = "{\"ProxyAddress\":\"127.0.0.1\",\"ProxyPort\":" + proxy.Port + ",\"ProxyUserName\":\"Asia\\\\puser\",\"ProxySecretCode\":\"pw\"}";
                // The host does not resolve, so only the proxy can serve the file.
                Assert.Equal("Success,False", Run(json, "http://files.example.test/file.bin", file, null).Last());
                Assert.Equal(Data, File.ReadAllBytes(file));
                Assert.Equal("Asia\\puser:pw", proxy.Credentials);
            }
        }

        [Theory]
        [InlineData("null", true, "missing.bin", "UnknownError,False", "Download failed as file not found")]
        [InlineData("null", false, "file.bin", "UnknownError,True", "Network Failure Status")]
        [InlineData(null, true, "file.bin", "UnHandled Exception Occured,False", "UnHandled Exception Occured")]
        public void ProgramReportsFailures(string standardInput, bool listening, string path, string status, string logged)
        {
            // Each run gets a fresh directory, handed to mono's local event log through
            // MONO_EVENTLOG_TYPE, so the check below finds only this run's entries.
            string events = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            using (FileServer server = new FileServer(Data, true))
            {
                // A port from FreePort has nothing listening after its probe stops, so the
                // connection fails. In the null case, standard input is closed without writing a
                // line.
                int port = listening ? server.Port : FileServer.FreePort();
                Assert.Equal(new[] { status }, Run(standardInput, "http://127.0.0.1:" + port + "/" + path, Path.GetTempFileName(), events));
            }

            Assert.Contains(Directory.GetFiles(events, "*.log", SearchOption.AllDirectories), entry => File.ReadAllText(entry).Contains(logged));
        }

        [Theory]
        [InlineData(true)]
        // Without range support the one segment is also the last.
        [InlineData(false)]
        public void StopCancelsTheDownloadAndRetryStartsAgain(bool acceptRanges)
        {
            using (FileServer server = new FileServer(Data, acceptRanges))
            {
                string file = Path.GetTempFileName();
                DownloadManager manager = new DownloadManager();
                // Stopping before the first DownLoad makes that call return RequestCanceled. The
                // test calls RetryDownload before each later attempt.
                manager.StopDownload();
                Assert.Equal(WebExceptionStatus.RequestCanceled, manager.DownLoad(server.Url, file));

                manager.RetryDownload();
                // The handler clears itself first, so the stop happens only once, on the first
                // request with a closed Range header. The server invokes it even when it ignores
                // ranges.
                server.OnRange = () =>
                {
                    server.OnRange = null;
                    manager.StopDownload();
                };
                Assert.Equal(WebExceptionStatus.RequestCanceled, manager.DownLoad(server.Url, file));

                manager.RetryDownload();
                // After two cancelled attempts, this download must still leave the file holding
                // every served byte.
                Assert.Equal(WebExceptionStatus.Success, manager.DownLoad(server.Url, file));
                Assert.Equal(Data, File.ReadAllBytes(file));
            }
        }

        /// <summary>
        /// Seed 7 makes every call with the same length return the same bytes, so Data equals
        /// MakeData(7000 * 1024).
        /// </summary>
        private static byte[] MakeData(int length)
        {
            byte[] data = new byte[length];
            new Random(7).NextBytes(data);
            return data;
        }

        /// <summary>
        /// Starts the program as a calling program does: two arguments and one line on standard
        /// input, or none when the line is null. Returns the lines it printed.
        /// </summary>
        private static string[] Run(string standardInput, string url, string outputFile, string eventDirectory)
        {
            string program = typeof(DownloadManager).Assembly.Location;
            // The URL goes unquoted and the output path quoted, as the two arguments after the
            // assembly path.
            ProcessStartInfo start = new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\"", program, url, outputFile))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            if (eventDirectory != null)
            {
                start.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + eventDirectory;
            }

            using (Process process = Process.Start(start))
            {
                if (standardInput != null)
                {
                    process.StandardInput.WriteLine(standardInput);
                }

                // Closing input, whether or not a line was written, lets a read of standard input
                // reach its end instead of blocking.
                process.StandardInput.Close();
                // Output is read while the process runs, so a full pipe cannot stall the program
                // before WaitForExit returns.
                var output = process.StandardOutput.ReadToEndAsync();
                Assert.True(process.WaitForExit(60000), "the program did not end");
                return output.Result.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }
    }
}
