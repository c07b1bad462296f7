/*
 * Checks that a scope made from options or from three strings sends its token request and device
 * call to its own domain with its own key and secret, and gets its own token while the parent API
 * keeps its token; null options must throw.
 */
using System;
using System.Threading.Tasks;
using VelraTro.OpenYS.Options;
using VelraTro.OpenYS.Requests;
using VelraTro.OpenYS.Scope;
using Xunit;

namespace VelraTro.OpenYS.Tests
{
    public class ScopeTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task ScopeCallsGoToItsDomainWithItsKeyAndItsOwnToken(bool fromOptions)
        {
            var platform = new Platform();
            var api = platform.CreateApi();
            // This is the first token request, so it gets "token-1" and the scope's token request
            // becomes the second, "token-2".
            await api.GetAccessTokenAsync();

            using IOpenYsScope scope = fromOptions
                ? api.CreateScope(new YSOptions { Domain = "http://scope.test", AppKey = "scope-key", AppSecret = "scope-secret" })
                : api.CreateScope("http://scope.test", "scope-key", "scope-secret");
            await scope.OpenYSApi.StartPtzDeviceAsync(new StartPtzDeviceRequest("C1", 1, 0, 1));

            // The parent's token request, then the scope's token request, then the PTZ call.
            Assert.Equal(3, platform.Requests.Count);
            var (tokenUri, tokenForm) = platform.Requests[1];
            Assert.Equal("http://scope.test/api/lapp/token/get", tokenUri.ToString());
            Assert.Equal(("scope-key", "scope-secret"), (tokenForm["appKey"], tokenForm["appSecret"]));
            var (ptzUri, ptzForm) = platform.Requests[2];
            Assert.Equal("http://scope.test/api/lapp/device/ptz/start", ptzUri.ToString());
            Assert.Equal("token-2", ptzForm["accessToken"]);
            // A new token request would have returned "token-3", so this proves the parent reuses
            // its token.
            Assert.Equal("token-1", (await api.GetAccessTokenAsync()).Value);
        }

        [Fact]
        public void NullOptionsIsArgumentNullException()
        {
            Assert.Throws<ArgumentNullException>(() => new Platform().CreateApi().CreateScope(null));
        }
    }
}
