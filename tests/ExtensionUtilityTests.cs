/*
 * Checks ExtensionUtility helpers directly: splitting a proxy user name into user and domain,
 * copying a directory tree with its success flag, and URL decoding of strings along with the
 * SecureString round trip.
 */
using System.IO;
using System.Security;
using Torritix.Services.SupportAssist.SupportAssistDownloadManager.CoreLib;
using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistDownloadManager.Tests
{
    public class ExtensionUtilityTests
    {
        [Theory]
        [InlineData("Asia\\ProxyUser", "ProxyUser", "Asia")]
        [InlineData("ProxyUser@asia.example", "ProxyUser", "asia.example")]
        [InlineData("ProxyUser", "ProxyUser", "")]
        public void ProxyUserNameSplitsIntoUserAndDomain(string userName, string user, string domain)
        {
            Assert.Equal(user, ExtensionUtility.GetProxyUserName(userName));
            Assert.Equal(domain, ExtensionUtility.GetProxyDomain(userName));
        }

        [Fact]
        public void DirectoryCopyCopiesTheNestedTreeAndFailsForAMissingSource()
        {
            string source = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string target = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "a");
            File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "b");

            // With the recursive flag, the copy recreates sub and its file under the new target. A
            // missing source returns false rather than throwing.
            Assert.True(ExtensionUtility.DirectoryCopy(source, target, true));
            Assert.Equal("a", File.ReadAllText(Path.Combine(target, "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(target, "sub", "b.txt")));
            Assert.False(ExtensionUtility.DirectoryCopy(Path.Combine(source, "missing"), target, true));

            // A file already in a subdirectory of the target fails the copy as a whole.
            string partial = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            ExtensionUtility.DirectoryCopy(Path.Combine(source, "sub"), Path.Combine(partial, "sub"), true);
            Assert.False(ExtensionUtility.DirectoryCopy(source, partial, true));
        }

        [Fact]
        public void StringsAreDecodedAndRoundTripThroughSecureString()
        {
            // The percent escapes %20 and %3A decode to a space and a colon.
            Assert.Equal("proxy host:80", "proxy%20host%3A80".ToDecodedString());
            Assert.Equal("pw", "pw".ToSecureString().SecureStrToString());
            // An empty string gives no SecureString, and a null SecureString reads back as an
            // empty string.
            Assert.Null(string.Empty.ToSecureString());
            Assert.Equal(string.Empty, ((SecureString)null).SecureStrToString());
        }
    }
}
