/*
 * Holds the serial, channel and direction that StopPtzDeviceAsync sends; unlike the start request,
 * it carries no speed.
 */
namespace VelraTro.OpenYS.Requests
{
    /// <summary>
    /// 停止云台控制
    /// </summary>
    public class StopPtzDeviceRequest : DeviceRequest
    {
        public StopPtzDeviceRequest(string deviceSerial, int channelNo, int direction) : base(deviceSerial, channelNo)
        {
            Direction = direction;
        }

        /// <summary>
        /// 操作命令, 0 to 11
        /// </summary>
        public int Direction { get; }
    }
}
