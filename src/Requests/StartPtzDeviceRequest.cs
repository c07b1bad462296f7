namespace VelraTro.OpenYS.Requests
{
    /// <summary>
    /// 开始云台控制
    /// </summary>
    public class StartPtzDeviceRequest : DeviceRequest
    {
        public StartPtzDeviceRequest(string deviceSerial, int channelNo, int direction, int speed) : base(deviceSerial, channelNo)
        {
            Direction = direction;
            Speed = speed;
        }

        /// <summary>
        /// 操作命令, 0 to 11
        /// </summary>
        public int Direction { get; }

        /// <summary>
        /// 云台速度, 0 to 2
        /// </summary>
        public int Speed { get; }
    }
}
