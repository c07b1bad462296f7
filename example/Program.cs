/*
 * Runs every platform call once from the command line. It builds a container through AddOpenYS
 * from the first three arguments and resolves the API. It then fetches a token, lists all cameras
 * and drives capture, pan-tilt, recordings and live address on the first camera listed. Last it
 * opens a scope under the fourth and fifth arguments. A platform error code ends the run with exit
 * code 1.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using VelraTro.OpenYS.Requests;

namespace VelraTro.OpenYS.Example
{
    /// <summary>
    /// Calls each endpoint once. Arguments: domain, app key, app secret, and a second app's key
    /// and secret for a scope.
    /// </summary>
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            var services = new ServiceCollection();
            services.AddOpenYS(options =>
            {
                options.Domain = args[0];
                options.AppKey = args[1];
                options.AppSecret = args[2];
            });
            // Disposed when Main returns, so the API and its cached token live only as long as
            // this provider.
            using var provider = services.BuildServiceProvider();
            var api = provider.GetRequiredService<IOpenYSApi>();

            try
            {
                var token = await api.GetAccessTokenAsync();
                Console.WriteLine($"token: {token.Value}, expires {token.ExpireTime}");

                var cameras = await api.AllCameraListAsync();
                foreach (var camera in cameras)
                {
                    Console.WriteLine($"camera: {camera.DeviceSerial}/{camera.ChannelNo} {camera.ChannelName} status {camera.Status}");
                }

                // The first camera's serial and channel feed every call below, so the app must
                // hold at least one camera.
                var serial = cameras[0].DeviceSerial;
                var channelNo = cameras[0].ChannelNo;
                foreach (var channel in await api.CameraDeviceAsync(serial))
                {
                    Console.WriteLine($"channel of {serial}: {channel.ChannelNo} {channel.ChannelName} on {channel.DeviceName}");
                }

                var capture = await api.CaptureDeviceAsync(new DeviceRequest(serial, channelNo));
                Console.WriteLine($"capture: {capture.PicUrl}");

                // Direction 2 at speed 1 lies in the 0-11 and 0-2 ranges that the requests
                // document, and stop names the same direction.
                await api.StartPtzDeviceAsync(new StartPtzDeviceRequest(serial, channelNo, 2, 1));
                await api.StopPtzDeviceAsync(new StopPtzDeviceRequest(serial, channelNo, 2));
                Console.WriteLine("ptz: started and stopped");

                // Recordings are asked for in Unix milliseconds, and the span here is 86,400,000
                // ms, one day.
                var start = new DateTimeOffset(2026, 12, 1, 0, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds();
                var end = new DateTimeOffset(2026, 12, 2, 0, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds();
                foreach (var video in await api.VideoByTimeAsync(new VideoByTimeRequest(serial, channelNo, start, end)))
                {
                    Console.WriteLine($"recording: {video.FileName} {DateTimeOffset.FromUnixTimeMilliseconds(video.StartTime):u} for {video.VideoLong}s");
                }

                // A failed live-address call returns no Url rather than throwing, so this line may
                // print an empty url.
                var live = await api.GetLiveAddressAsync(new GetLiveAddressRequest { DeviceSerial = serial, ChannelNo = channelNo, Protocol = 2 });
                Console.WriteLine($"live: {live.Url} until {live.ExpireTime}");

                // The scope builds a container of its own with its own token, and leaving the try
                // disposes that container.
                using var scope = api.CreateScope(args[0], args[3], args[4]);
                foreach (var camera in await scope.OpenYSApi.AllCameraListAsync())
                {
                    Console.WriteLine($"second app's camera: {camera.DeviceSerial}/{camera.ChannelNo} {camera.ChannelName}");
                }
            }
            catch (YSResponseException ex)
            {
                Console.WriteLine(ex);
                Environment.ExitCode = 1;
            }
        }
    }
}
