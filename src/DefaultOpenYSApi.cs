/*
 * Wraps the service's HTTP endpoints for device capture, pan-tilt control, recordings, camera
 * lists and live addresses. Each call gets a token from IAccessTokenManager and posts form-encoded
 * parameters through the named back-channel client. It then fails on a non-success HTTP status,
 * logs the body and checks the JSON code field with EnsureYSSuccessStatusCodeAsync before reading
 * data. A code of 10002 triggers a token refresh, but the call still throws, so the caller must
 * retry to use the new token. Results are mapped from the data element by camelCase property
 * names.
 */
using VelraTro.OpenYS.Options;
using VelraTro.OpenYS.Requests;
using VelraTro.OpenYS.Responses;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace VelraTro.OpenYS
{
    public class DefaultOpenYSApi : IOpenYSApi
    {
        public DefaultOpenYSApi(
            IServiceProvider serviceProvider,
            IOptionsMonitor<YSOptions> options,
            ILoggerFactory loggerFactory,
            IAccessTokenManager accessTokenManager,
            IHttpClientFactory httpClientFactory)
        {
            ServiceProvider = serviceProvider;
            OptionsMonitor = options;
            AccessTokenManager = accessTokenManager;
            Logger = loggerFactory.CreateLogger(GetType().FullName);
            // Uses the same client name as the token manager, so both share one named-client
            // configuration and post to relative paths.
            BackChannel = httpClientFactory.CreateClient("ys_backchannel");
        }

        protected IOptionsMonitor<YSOptions> OptionsMonitor { get; }
        protected ILogger Logger { get; }

        /// <summary>
        /// 直接从<see cref="IOptionsMonitor{TOptions}"/>获取配置
        /// </summary>
        protected virtual YSOptions Options { get => OptionsMonitor.CurrentValue; }

        protected virtual HttpClient BackChannel { get; }

        /// <summary>
        /// 请求的<see cref="AccessToken"/>管理器
        /// </summary>
        protected virtual IAccessTokenManager AccessTokenManager { get; }

        public IServiceProvider ServiceProvider { get; }

        /// <summary>
        /// Blocking counterpart of EnsureYSSuccessStatusCodeAsync with the same code handling,
        /// except that on 10002 it waits synchronously for the refresh before throwing. action
        /// appears only in the log line and the exception message.
        /// </summary>
        protected void EnsureYSSuccessStatusCode(JsonDocument payload, string action)
        {
            var root = payload.RootElement;
            if (root.TryGetProperty("code", out var codeElement))
            {
                var code = int.Parse(codeElement.GetString());
                // 请求成功
                if (code == 200)
                {
                    return;
                }

                // token超时
                if (code == 10002)
                {
                    AccessTokenManager.RefreshAccessTokenAsync().GetAwaiter().GetResult();
                }

                var msg = string.Empty;
                if (root.TryGetProperty("msg", out var msgElement))
                {
                    msg = msgElement.GetString();
                }

                Logger.LogDebug($"{action}失败！ code:{code}  msg:{msg}");
                throw new YSResponseException($"{action}失败！", code, msg);
            }

            throw new ArgumentException("payload中不包含code属性，请检查payload的值");
        }

        /// <summary>
        /// Returns when code is the string "200". Any other code throws YSResponseException
        /// carrying code and msg, and a missing code throws ArgumentException. int.Parse needs code
        /// as a JSON string of digits.
        /// </summary>
        protected async Task EnsureYSSuccessStatusCodeAsync(JsonDocument payload, string action)
        {
            var root = payload.RootElement;
            if (root.TryGetProperty("code", out var codeElement))
            {
                var code = int.Parse(codeElement.GetString());
                // 请求成功
                if (code == 200)
                {
                    return;
                }

                // token超时
                if (code == 10002)
                {
                    // The cached token is replaced before the exception, so a retry by the caller
                    // picks up the new token; the failed request itself is not repeated.
                    await AccessTokenManager.RefreshAccessTokenAsync();
                }

                var msg = string.Empty;
                if (root.TryGetProperty("msg", out var msgElement))
                {
                    msg = msgElement.GetString();
                }

                Logger.LogDebug($"{action}失败！ code:{code}  msg:{msg}");
                throw new YSResponseException($"{action}失败！", code, msg);
            }

            throw new ArgumentException("payload中不包含code属性，请检查payload的值");
        }

        /// <summary>
        /// 反序列化payload
        /// </summary>
        protected T DeserializeDataElement<T>(JsonDocument payload)
        {
            // Only data is deserialized; root-level fields such as page must be read separately by
            // the caller.
            if (!payload.RootElement.TryGetProperty("data", out var dataElement))
                throw new Exception("返回的json数据中不包含data属性");

            // GetRawText turns the data element back into a JSON string, which is then
            // deserialized into T with the options below.
            return Deserialize<T>(dataElement.GetRawText());
        }
        /// <summary>
        /// The camelCase policy maps a property such as DeviceSerial to the key deviceSerial.
        /// Matching is otherwise case-sensitive, so keys with other casing leave properties unset.
        /// </summary>
        protected T Deserialize<T>(string jsonStr) => JsonSerializer.Deserialize<T>(jsonStr, new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,

        });

        /// <summary>
        /// 获取<see cref="AccessToken"/>
        /// </summary>
        public virtual Task<AccessToken> GetAccessTokenAsync()
        {
            return AccessTokenManager.GetAccessTokenAsync();
        }

        #region 设备管理
        #region 设备抓图
        /// <inheritdoc/>
        public virtual async Task<CaptureDeviceResponse> CaptureDeviceAsync(DeviceRequest request)
        {
            // Calls the manager directly rather than the virtual GetAccessTokenAsync, so an
            // override of that method does not affect this call.
            var accessToken = await AccessTokenManager.GetAccessTokenAsync();

            var parameters = new Dictionary<string, string>()
            {
                {"accessToken", accessToken.Value},
                {"deviceSerial", request.DeviceSerial},
                {"channelNo", request.ChannelNo.ToString() },
            };

            var response = await BackChannel.PostAsync("/api/lapp/device/capture", new FormUrlEncodedContent(parameters));
            // EnsureSuccessStatusCode throws HttpRequestException on a non-2xx status, before the
            // body is read.
            response.EnsureSuccessStatusCode();

            var content = await response.Content.ReadAsStringAsync();
            Logger.LogDebug($"CaptureDevice Server Response: {content}");
            using var payload = JsonDocument.Parse(content);
            // A failing code throws here, so the result is only built from a successful response.
            await EnsureYSSuccessStatusCodeAsync(payload, "设备抓拍图片");

            CaptureDeviceResponse result = DeserializeDataElement<CaptureDeviceResponse>(payload);
            // Serial and channel come from the request and overwrite whatever the data element
            // held for them.
            result.DeviceSerial = request.DeviceSerial;
            result.ChannelNo = request.ChannelNo;

            return result;
        }
        #endregion

        #region 设备云台控制
        /// <inheritdoc/>
        public virtual async Task StartPtzDeviceAsync(StartPtzDeviceRequest request)
        {
            // The token comes through the virtual GetAccessTokenAsync, so a subclass override
            // applies here.
            var accessToken = await GetAccessTokenAsync();

            var parameters = new Dictionary<string, string>()
            {
                {"accessToken", accessToken.Value},
                {"deviceSerial", request.DeviceSerial},
                {"channelNo", request.ChannelNo.ToString() },
                {"direction", request.Direction.ToString() },
                {"speed", request.Speed.ToString() },
            };

            var response = await BackChannel.PostAsync("/api/lapp/device/ptz/start", new FormUrlEncodedContent(parameters));
            response.EnsureSuccessStatusCode();

            var content = await response.Content.ReadAsStringAsync();
            Logger.LogDebug($"StartPtzDevice Server Response: {content}");

            using var payload = JsonDocument.Parse(content);
            // No data is read; success means only that this check did not throw.
            await EnsureYSSuccessStatusCodeAsync(payload, "开始云台控制");
        }

        /// <inheritdoc/>
        public virtual async Task StopPtzDeviceAsync(StopPtzDeviceRequest request)
        {
            var accessToken = await GetAccessTokenAsync();

            var parameters = new Dictionary<string, string>()
            {
                {"accessToken", accessToken.Value},
                {"deviceSerial", request.DeviceSerial},
                {"channelNo", request.ChannelNo.ToString() },
                {"direction", request.Direction.ToString() },
            };

            var response = await BackChannel.PostAsync("/api/lapp/device/ptz/stop", new FormUrlEncodedContent(parameters));
            response.EnsureSuccessStatusCode();

            var content = await response.Content.ReadAsStringAsync();
            Logger.LogDebug($"StopPtzDevice Server Response: {content}");
            using var payload = JsonDocument.Parse(content);
            // Unlike the start call, no speed is sent, only the direction.
            await EnsureYSSuccessStatusCodeAsync(payload, "停止云台控制");
        }
        #endregion

        #endregion

        #region 视频管理
        /// <inheritdoc/>
        public virtual async Task<List<VideoByTimeResponse>> VideoByTimeAsync(VideoByTimeRequest request)
        {
            var accessToken = await GetAccessTokenAsync();

            var parameters = new Dictionary<string, string>()
            {
                {"accessToken", accessToken.Value},
                {"deviceSerial", request.DeviceSerial},
                {"channelNo", request.ChannelNo.ToString() },
                {"startTime", request.StartTime.ToString() },
                {"endTime", request.EndTime.ToString() },
                {"recType", request.RecType.ToString() },
            };

            var response = await BackChannel.PostAsync("/api/lapp/video/by/time", new FormUrlEncodedContent(parameters));
            response.EnsureSuccessStatusCode();

            var content = await response.Content.ReadAsStringAsync();
            Logger.LogDebug($"VideoByTimeAsync Server Response: {content}");
            using var payload = JsonDocument.Parse(content);
            await EnsureYSSuccessStatusCodeAsync(payload, "根据时间获取存储文件信息");

            // The data element must be a JSON array for this list deserialization.
            return DeserializeDataElement<List<VideoByTimeResponse>>(payload);
        }
        #endregion

        #region 监控点管理
        #region 获取摄像头列表
        /// <inheritdoc/>
        public virtual async Task<PagingListResponse<CameraListResponse>> CameraListAsync(PagingListRequest request)
        {
            var accessToken = await GetAccessTokenAsync();

            var parameters = new Dictionary<string, string>()
            {
                { "accessToken", accessToken.Value},
                { "pageStart", request.PageStart.ToString() },
                { "pageSize", request.PageSize .ToString()},
            };

            var response = await BackChannel.PostAsync("/api/lapp/camera/list", new FormUrlEncodedContent(parameters));
            response.EnsureSuccessStatusCode();

            var content = await response.Content.ReadAsStringAsync();
            Logger.LogDebug($"CameraListAsync Server Response: {content}");
            using var payload = JsonDocument.Parse(content);
            await EnsureYSSuccessStatusCodeAsync(payload, "获取摄像头列表");
            // Paging totals sit in a root-level page object, separate from data. GetInt32 requires
            // total, page and size to be JSON numbers.
            var pageElement = payload.RootElement.GetProperty("page");
            return new PagingListResponse<CameraListResponse>(
                pageElement.GetProperty("total").GetInt32(),
                pageElement.GetProperty("page").GetInt32(),
                pageElement.GetProperty("size").GetInt32(),
                DeserializeDataElement<List<CameraListResponse>>(payload)
                );
        }
        #endregion

        #region 获取指定设备通道
        /// <inheritdoc/>
        public virtual async Task<List<CameraDeviceResponse>> CameraDeviceAsync(string deviceSerial)
        {
            // deviceSerial is sent as given, without the trimming GetLiveAddressAsync applies.
            var accessToken = await GetAccessTokenAsync();

            var parameters = new Dictionary<string, string>()
            {
                { "accessToken", accessToken.Value},
                { "deviceSerial", deviceSerial },
            };

            var response = await BackChannel.PostAsync("/api/lapp/device/camera/list", new FormUrlEncodedContent(parameters));
            response.EnsureSuccessStatusCode();

            var content = await response.Content.ReadAsStringAsync();
            Logger.LogDebug($"CameraDeviceAsync Server Response: {content}");
            using var payload = JsonDocument.Parse(content);
            await EnsureYSSuccessStatusCodeAsync(payload, "获取指定设备的通道信息");

            return DeserializeDataElement<List<CameraDeviceResponse>>(payload);
        }
        #endregion
        #endregion

        #region 直播管理
        #region 获取播放地址
        /// <inheritdoc/>
        public virtual async Task<LiveAddressResponse> GetLiveAddressAsync(GetLiveAddressRequest request)
        {
            var accessToken = await GetAccessTokenAsync();

            // Only accessToken and deviceSerial are always sent. A null DeviceSerial throws on
            // Trim before any request is made.
            var parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "accessToken", accessToken.Value},
                { "deviceSerial", request.DeviceSerial.Trim() },
            };

            // Each optional field is added only when set: numbers greater than zero, strings that
            // are not null or whitespace (trimmed), and dates that have a value. Zero therefore
            // means omitted; ChannelNo 0 sends no channelNo.
            if (request.ChannelNo > 0)
            {
                parameters.Add("channelNo", request.ChannelNo.ToString());
            }

            if (request.Protocol > 0)
            {
                parameters.Add("protocol", request.Protocol.ToString());
            }

            if (!string.IsNullOrWhiteSpace(request.Code))
            {
                parameters.Add("code", request.Code.Trim());
            }

            if (request.ExpireTime > 0)
            {
                parameters.Add("expireTime", request.ExpireTime.ToString());
            }

            if (!string.IsNullOrWhiteSpace(request.Type))
            {
                parameters.Add("type", request.Type.Trim());
            }

            if (request.Quality > 0)
            {
                parameters.Add("quality", request.Quality.ToString());
            }

            if (request.StartTime.HasValue)
            {
                // Sent in the pattern yyyy-MM-dd HH:mm:ss with no time zone conversion of the
                // DateTime.
                parameters.Add("startTime", request.StartTime.Value.ToString("yyyy-MM-dd HH:mm:ss"));
            }

            if (request.StopTime.HasValue)
            {
                parameters.Add("stopTime", request.StopTime.Value.ToString("yyyy-MM-dd HH:mm:ss"));
            }

            if (request.SupportH265 > 0)
            {
                parameters.Add("supportH265", request.SupportH265.ToString());
            }

            if (!string.IsNullOrWhiteSpace(request.PlaybackSpeed))
            {
                parameters.Add("playbackSpeed", request.PlaybackSpeed.Trim());
            }

            if (!string.IsNullOrWhiteSpace(request.GbChannel))
            {
                // Sent under the lowercase key gbchannel, unlike the camelCase keys above.
                parameters.Add("gbchannel", request.GbChannel.Trim());
            }

            // Fallback holding only the token, returned when anything in the try block fails.
            var result = new LiveAddressResponse
            {
                AccessToken = accessToken.Value,
            };
            // Failures from the HTTP call, status check, parsing, code check or deserialization
            // are logged and not rethrown, so the caller gets a response with Url unset instead of
            // an exception. Token retrieval above sits outside the try and still throws.
            try
            {
                var response = await BackChannel.PostAsync("/api/lapp/v2/live/address/get", new FormUrlEncodedContent(parameters));
                response.EnsureSuccessStatusCode();

                var content = await response.Content.ReadAsStringAsync();
                Logger.LogDebug($"CameraDeviceAsync Server Response: {content}");
                using var payload = JsonDocument.Parse(content);
                await EnsureYSSuccessStatusCodeAsync(payload, "获取播放地址");

                result = DeserializeDataElement<LiveAddressResponse>(payload);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
            }
            finally
            {
                // Covers a data element of JSON null, for which deserialization yields null.
                if (result == null)
                    result = new LiveAddressResponse
                    {
                        AccessToken = accessToken.Value,
                    };
            }

            if (result != null)
            {
                // Overwrites AccessToken with the token used for the request, since
                // deserialization replaced the fallback object.
                result.AccessToken = accessToken.Value;
            }

            return result;
        }
        #endregion
        #endregion
    }
}
