using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraTro.OpenYS.Requests;
using VelraTro.OpenYS.Responses;

namespace VelraTro.OpenYS
{
    /// <summary>
    /// The YS open platform's endpoints. A platform "code" other than "200" is a
    /// <see cref="YSResponseException"/>.
    /// </summary>
    public interface IOpenYSApi
    {
        /// <summary>
        /// The container that this API was resolved from.
        /// </summary>
        IServiceProvider ServiceProvider { get; }

        /// <summary>
        /// 获取<see cref="AccessToken"/>
        /// </summary>
        Task<AccessToken> GetAccessTokenAsync();

        /// <summary>
        /// 设备抓拍图片
        /// </summary>
        Task<CaptureDeviceResponse> CaptureDeviceAsync(DeviceRequest request);

        /// <summary>
        /// 开始云台控制
        /// </summary>
        Task StartPtzDeviceAsync(StartPtzDeviceRequest request);

        /// <summary>
        /// 停止云台控制
        /// </summary>
        Task StopPtzDeviceAsync(StopPtzDeviceRequest request);

        /// <summary>
        /// 根据时间获取存储文件信息
        /// </summary>
        Task<List<VideoByTimeResponse>> VideoByTimeAsync(VideoByTimeRequest request);

        /// <summary>
        /// 获取摄像头列表
        /// </summary>
        Task<PagingListResponse<CameraListResponse>> CameraListAsync(PagingListRequest request);

        /// <summary>
        /// 获取指定设备的通道信息
        /// </summary>
        Task<List<CameraDeviceResponse>> CameraDeviceAsync(string deviceSerial);

        /// <summary>
        /// 获取播放地址. On a failure it returns the token with no Url instead of throwing.
        /// </summary>
        Task<LiveAddressResponse> GetLiveAddressAsync(GetLiveAddressRequest request);
    }
}
