/*
 * Checks each endpoint's request form and response mapping against the Platform helper. Its Answer
 * callback gets the path and the posted form, and returns a body, or null for the default answer.
 * Several answers echo form fields back, so asserting on the result proves what was sent. Covered
 * are capture, pan-tilt, recordings, camera pages, a device's channels, live address and the 10002
 * refresh.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using VelraTro.OpenYS.Requests;
using Xunit;

namespace VelraTro.OpenYS.Tests
{
    public class OpenYSApiTests
    {
        /// <summary>
        /// A format string with doubled braces: string.Format(CameraJson, 7) gives channel 7 of C1,
        /// named Gate 7, with status 1.
        /// </summary>
        private const string CameraJson = "{{\"deviceSerial\":\"C1\",\"channelNo\":{0},\"channelName\":\"Gate {0}\",\"status\":1}}";

        [Fact]
        public async Task CaptureSendsSerialAndChannelWithToken()
        {
            var platform = new Platform { Answer = (path, form) => path == "/api/lapp/device/capture" ? Platform.Ok("{\"picUrl\":\"http://pic/1.jpg\"}") : null };

            var result = await platform.CreateApi().CaptureDeviceAsync(new DeviceRequest("C1", 2));

            var form = Assert.Single(platform.FormsTo("/api/lapp/device/capture"));
            Assert.Equal(new[] { "token-1", "C1", "2" }, new[] { form["accessToken"], form["deviceSerial"], form["channelNo"] });
            Assert.Equal("http://pic/1.jpg", result.PicUrl);
            // The response body holds only picUrl, so the serial and channel on the result come
            // from the request.
            Assert.Equal("C1", result.DeviceSerial);
            Assert.Equal(2, result.ChannelNo);
        }

        [Fact]
        public async Task PtzStartAndStopSendDirectionAndSpeed()
        {
            var platform = new Platform();
            var api = platform.CreateApi();

            await api.StartPtzDeviceAsync(new StartPtzDeviceRequest("C1", 1, 3, 2));
            await api.StopPtzDeviceAsync(new StopPtzDeviceRequest("C1", 1, 3));

            var start = Assert.Single(platform.FormsTo("/api/lapp/device/ptz/start"));
            Assert.Equal(new[] { "token-1", "C1", "1", "3", "2" }, new[] { start["accessToken"], start["deviceSerial"], start["channelNo"], start["direction"], start["speed"] });
            var stop = Assert.Single(platform.FormsTo("/api/lapp/device/ptz/stop"));
            // Comparing AllKeys in order shows that the stop form has exactly these four fields
            // and no speed.
            Assert.Equal(new[] { "token-1", "C1", "1", "3" }, stop.AllKeys.Select(key => stop[key]));
        }

        [Fact]
        public async Task VideoByTimeSendsTheSpanInMilliseconds()
        {
            // The answer echoes startTime and endTime back, so the result's times prove that the
            // request's milliseconds went out unchanged.
            var platform = new Platform { Answer = (path, form) => path == "/api/lapp/video/by/time" ? Platform.Ok($"[{{\"startTime\":{form["startTime"]},\"endTime\":{form["endTime"]},\"fileName\":\"a.mp4\"}}]") : null };

            // A span of 3,600,000 ms, one hour, with recType 2, which is posted as "2".
            var videos = await platform.CreateApi().VideoByTimeAsync(new VideoByTimeRequest("C1", 1, 1796112000000, 1796115600000, 2));

            var form = Assert.Single(platform.FormsTo("/api/lapp/video/by/time"));
            Assert.Equal("2", form["recType"]);
            var video = Assert.Single(videos);
            Assert.Equal(1796112000000, video.StartTime);
            Assert.Equal(1796115600000, video.EndTime);
            Assert.Equal("a.mp4", video.FileName);
        }

        [Fact]
        public async Task CameraListReadsOnePageWithItsPaging()
        {
            var platform = new Platform
            {
                Answer = (path, form) => path == "/api/lapp/camera/list"
                    ? $"{{\"code\":\"200\",\"page\":{{\"total\":12,\"page\":{form["pageStart"]},\"size\":{form["pageSize"]}}},\"data\":[{string.Format(CameraJson, 7)}]}}"
                    : null,
            };

            var page = await platform.CreateApi().CameraListAsync(new PagingListRequest { PageStart = 1, PageSize = 5 });

            // A total of 12 at size 5 gives TotalPage 3, which is 12/5 rounded up; page and size
            // are echoed from the form.
            Assert.Equal((12, 1, 5, 3), (page.Total, page.Page, page.Size, page.TotalPage));
            var camera = Assert.Single(page.Data);
            Assert.Equal("Gate 7", camera.ChannelName);
            Assert.Equal(7, camera.ChannelNo);
        }

        [Fact]
        public async Task AllCameraListAsksEveryPageOnceInOrder()
        {
            var platform = new Platform
            {
                Answer = (path, form) =>
                {
                    if (path != "/api/lapp/camera/list")
                    {
                        return null;
                    }

                    var page = int.Parse(form["pageStart"]);
                    // Page p holds at most 10 channels, starting at p*10 and stopping below 25:
                    // page 0 gives 0-9, page 1 gives 10-19 and page 2 gives the five channels
                    // 20-24.
                    var data = Enumerable.Range(page * 10, Math.Min(10, 25 - page * 10)).Select(i => string.Format(CameraJson, i));
                    return $"{{\"code\":\"200\",\"page\":{{\"total\":25,\"page\":{page},\"size\":10}},\"data\":[{string.Join(",", data)}]}}";
                },
            };

            var cameras = await platform.CreateApi().AllCameraListAsync();

            Assert.Equal(Enumerable.Range(0, 25), cameras.Select(camera => camera.ChannelNo));
            // The pages are sorted before comparing, so the calls may run in any order, but 0, 1
            // and 2 are each asked exactly once and the merged list must still run from 0 to 24.
            Assert.Equal(new[] { "0", "1", "2" }, platform.FormsTo("/api/lapp/camera/list").Select(form => form["pageStart"]).OrderBy(page => page));
        }

        [Fact]
        public async Task CameraDeviceListsTheChannelsOfOneDevice()
        {
            var platform = new Platform
            {
                Answer = (path, form) => path == "/api/lapp/device/camera/list"
                    ? Platform.Ok($"[{{\"deviceSerial\":\"{form["deviceSerial"]}\",\"channelNo\":1,\"channelName\":\"Gate\",\"deviceName\":\"Front\",\"relatedIpc\":true}}]")
                    : null,
            };

            // The answer echoes the serial, so DeviceSerial C1 on the result shows that it was
            // sent.
            var channels = await platform.CreateApi().CameraDeviceAsync("C1");

            var channel = Assert.Single(channels);
            Assert.Equal(("C1", 1, "Gate", "Front", true), (channel.DeviceSerial, channel.ChannelNo, channel.ChannelName, channel.DeviceName, channel.RelatedIpc));
        }

        [Fact]
        public async Task LiveAddressSendsOnlyTheFieldsThatAreSet()
        {
            var platform = new Platform
            {
                Answer = (path, form) => path == "/api/lapp/v2/live/address/get" ? Platform.Ok("{\"id\":\"1\",\"url\":\"http://live/C1\",\"expireTime\":\"2026-12-14 00:00:00\"}") : null,
            };

            var live = await platform.CreateApi().GetLiveAddressAsync(new GetLiveAddressRequest { DeviceSerial = " C1 ", ChannelNo = 1, Protocol = 2 });

            var form = Assert.Single(platform.FormsTo("/api/lapp/v2/live/address/get"));
            // Only the fields that are set are posted, in this order; fields left unset are left
            // out of the form, and " C1 " arrives trimmed.
            Assert.Equal(new[] { "accessToken", "deviceSerial", "channelNo", "protocol" }, form.AllKeys);
            Assert.Equal(new[] { "C1", "1", "2" }, new[] { form["deviceSerial"], form["channelNo"], form["protocol"] });
            // The result also carries the token that the call used.
            Assert.Equal(("http://live/C1", "token-1"), (live.Url, live.AccessToken));
        }

        [Fact]
        public async Task LiveAddressFailureReturnsTheTokenWithoutUrl()
        {
            // The token fetch gets the default answer, and every other path fails with 20018.
            var platform = new Platform { Answer = (path, form) => path == Platform.TokenPath ? null : Platform.Fail("20018") };

            var live = await platform.CreateApi().GetLiveAddressAsync(new GetLiveAddressRequest { DeviceSerial = "C1" });

            // No exception is thrown: a failed live address comes back with a null Url and the
            // token still set.
            Assert.Null(live.Url);
            Assert.Equal("token-1", live.AccessToken);
        }

        [Fact]
        public async Task Code10002RefreshesTheTokenAndStillThrows()
        {
            // Capture fails with 10002 only while it carries token-1.
            var platform = new Platform { Answer = (path, form) => path == "/api/lapp/device/capture" && form["accessToken"] == "token-1" ? Platform.Fail("10002") : null };
            var api = platform.CreateApi();

            var ex = await Assert.ThrowsAsync<YSResponseException>(() => api.CaptureDeviceAsync(new DeviceRequest("C1", 1)));

            Assert.Equal(10002, ex.Code);
            // The 10002 caused a second token fetch, yet the call still threw; the new token-2 is
            // what later calls get from the cache.
            Assert.Equal(2, platform.FormsTo(Platform.TokenPath).Count);
            Assert.Equal("token-2", (await api.GetAccessTokenAsync()).Value);
        }
    }
}
