// Stand-in for the YS open platform's HTTP server, so that the library and its example run on this
// machine. It answers the paths that the library calls from the apps in data.json and the tokens
// it issued; it is no part of the library.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using VelraTro.OpenYS.YSServer;

var app = WebApplication.CreateBuilder(args).Build();
var data = JsonSerializer.Deserialize<StandInData>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")), JsonSerializerOptions.Web);
// Issued tokens stay valid for the life of the process, because nothing here checks their
// expireTime or removes them, whereas the YS platform rejects an expired token with code 10002.
var tokens = new ConcurrentDictionary<string, YSApp>();

app.MapPost("/api/lapp/token/get", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    var ysApp = data.Apps.FirstOrDefault(a => a.AppKey == form["appKey"] && a.AppSecret == form["appSecret"]);
    if (ysApp == null)
    {
        return Error("10030", "appKey and appSecret do not match");
    }

    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
    tokens[token] = ysApp;
    return Success(new { accessToken = token, expireTime = DateTimeOffset.UtcNow.AddDays(7).ToUnixTimeMilliseconds() });
});

app.MapPost("/api/lapp/device/capture", (HttpRequest request) => WithChannel(request, (form, device, channel) =>
    Success(new { picUrl = PicUrl(request, device, channel) })));

app.MapPost("/api/lapp/device/ptz/start", (HttpRequest request) => WithChannel(request, (form, device, channel) =>
    InRange(form["direction"], 11) && InRange(form["speed"], 2) ? Success(null) : Error("10001", "direction or speed is out of range")));

app.MapPost("/api/lapp/device/ptz/stop", (HttpRequest request) => WithChannel(request, (form, device, channel) =>
    InRange(form["direction"], 11) ? Success(null) : Error("10001", "direction is out of range")));

app.MapPost("/api/lapp/video/by/time", (HttpRequest request) => WithChannel(request, (form, device, channel) =>
{
    if (!long.TryParse(form["startTime"], out var start) || !long.TryParse(form["endTime"], out var end))
    {
        return Error("10001", "startTime and endTime are Unix milliseconds");
    }

    return Success(channel.Recordings.Where(r => r.StartTime < end && r.EndTime > start).Select(r => new
    {
        id = r.StartTime / 1000 + channel.ChannelNo,
        recType = r.RecType,
        startTime = r.StartTime,
        endTime = r.EndTime,
        deviceSerial = device.DeviceSerial,
        channelNo = channel.ChannelNo,
        fileName = $"{device.DeviceSerial}_{channel.ChannelNo}_{r.StartTime}.mp4",
        videoLong = (r.EndTime - r.StartTime) / 1000,
        createTime = r.EndTime,
        coverPic = PicUrl(request, device, channel),
    }));
}));

app.MapPost("/api/lapp/camera/list", (HttpRequest request) => WithApp(request, (form, ysApp) =>
{
    int.TryParse(form["pageStart"], out var page);
    if (!int.TryParse(form["pageSize"], out var size) || size <= 0)
    {
        size = 10;
    }

    var cameras = ysApp.Devices.SelectMany(device => device.Channels.Select(channel => new
    {
        deviceSerial = device.DeviceSerial,
        channelNo = channel.ChannelNo,
        channelName = channel.ChannelName,
        status = channel.Status,
        picUrl = PicUrl(request, device, channel),
        isEncrypt = 0,
        videoLevel = 2,
        permission = -1,
    })).ToList();
    return Results.Json(new
    {
        code = "200",
        msg = "Operation succeeded",
        page = new { total = cameras.Count, page, size },
        data = cameras.Skip(page * size).Take(size),
    });
}));

app.MapPost("/api/lapp/device/camera/list", (HttpRequest request) => WithDevice(request, (form, device) =>
    Success(device.Channels.Select(channel => new
    {
        deviceSerial = device.DeviceSerial,
        ipcSerial = device.DeviceSerial,
        channelNo = channel.ChannelNo,
        channelName = channel.ChannelName,
        deviceName = device.DeviceName,
        status = channel.Status,
        picUrl = PicUrl(request, device, channel),
        isEncrypt = 0,
        videoLevel = 2,
        relatedIpc = false,
    }))));

app.MapPost("/api/lapp/v2/live/address/get", (HttpRequest request) => WithChannel(request, (form, device, channel) =>
{
    var protocol = string.IsNullOrEmpty(form["protocol"]) ? "1" : form["protocol"].ToString();
    var seconds = int.TryParse(form["expireTime"], out var expireTime) && expireTime > 0 ? expireTime : 1800;
    return Success(new
    {
        id = Guid.NewGuid().ToString("N"),
        url = $"{request.Scheme}://{request.Host}/live/{device.DeviceSerial}/{channel.ChannelNo}?protocol={protocol}",
        expireTime = DateTime.Now.AddSeconds(seconds).ToString("yyyy-MM-dd HH:mm:ss"),
    });
}));

app.Run();

// Every path but the token's needs a token that this stand-in issued; the serial and channel must
// be the token's app's. A missing channelNo means channel 1.
async Task<IResult> WithApp(HttpRequest request, Func<IFormCollection, YSApp, IResult> answer)
{
    var form = await request.ReadFormAsync();
    return tokens.TryGetValue(form["accessToken"].ToString(), out var ysApp) ? answer(form, ysApp) : Error("10002", "accessToken is invalid or expired");
}

Task<IResult> WithDevice(HttpRequest request, Func<IFormCollection, Device, IResult> answer) => WithApp(request, (form, ysApp) =>
    ysApp.Devices.FirstOrDefault(d => d.DeviceSerial == form["deviceSerial"]) is { } device ? answer(form, device) : Error("20018", "the app holds no such device"));

Task<IResult> WithChannel(HttpRequest request, Func<IFormCollection, Device, Channel, IResult> answer) => WithDevice(request, (form, device) =>
    device.Channels.FirstOrDefault(c => c.ChannelNo.ToString() == (string.IsNullOrEmpty(form["channelNo"]) ? "1" : form["channelNo"].ToString())) is { } channel
        ? answer(form, device, channel)
        : Error("20018", "the app holds no such channel"));

static bool InRange(string value, int max) => int.TryParse(value, out var number) && number >= 0 && number <= max;

// These picture addresses point at a path that this server maps no handler for, so fetching one
// returns no image, unlike the platform's capture URLs.
static string PicUrl(HttpRequest request, Device device, Channel channel) => $"{request.Scheme}://{request.Host}/capture/{device.DeviceSerial}/{channel.ChannelNo}.jpg";

static IResult Success(object data) => Results.Json(new { code = "200", msg = "Operation succeeded", data });

static IResult Error(string code, string msg) => Results.Json(new { code, msg });
