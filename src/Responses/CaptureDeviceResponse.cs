/*
 * Picture URL of a capture, with serial and channel copied from the request.
 */
namespace VelraTro.OpenYS.Responses
{
    /// <summary>
    /// 设备抓拍图片 response
    /// </summary>
    public class CaptureDeviceResponse
    {
        public string PicUrl { get; set; }
        public string DeviceSerial { get; set; }
        public int ChannelNo { get; set; }
    }
}
