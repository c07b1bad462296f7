/*
 * Immutable pair of device serial and channel number that targets one channel of a device, as
 * CaptureDeviceAsync uses it.
 */
namespace VelraTro.OpenYS.Requests
{
    public class DeviceRequest
    {
        public DeviceRequest(string deviceSerial, int channelNo)
        {
            DeviceSerial = deviceSerial;
            ChannelNo = channelNo;
        }

        /// <summary>
        /// 设备序列号
        /// </summary>
        public string DeviceSerial { get; }

        /// <summary>
        /// 通道号
        /// </summary>
        public int ChannelNo { get; }
    }
}
