using System.Net;
using Xunit;

namespace WSJT_X_HrdLogLookup.Tests
{
    /// <summary>
    /// The request goes through a proxy, as the http_proxy setting sends it, to the update-server
    /// stand-in that stubs/start.sh starts on port 8091 with version 1.5.0.
    /// </summary>
    public class MiscTests
    {
        private readonly misc m = new misc();

        [Fact]
        public void FinalVersionComesFromTheUpdateServer()
        {
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:8091/");
            Assert.Equal("1.5.0", m.getFinalVersion());
        }

        [Fact]
        public void NoUpdateServerGivesNoVersion()
        {
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + FreePort.Get() + "/");
            Assert.Equal("", m.getFinalVersion());
        }
    }
}
