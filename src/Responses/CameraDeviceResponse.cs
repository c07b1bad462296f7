/*
 * One channel entry from a device's channel list, filled from each data array item by camelCase
 * name matching, such as ipcSerial into IpcSerial.
 */
namespace VelraTro.OpenYS.Responses
{
    public class CameraDeviceResponse
    {
        public string DeviceSerial { get; set; }
        public string IpcSerial { get; set; }
        public int ChannelNo { get; set; }
        public string ChannelName { get; set; }
        public string DeviceName { get; set; }
        public int Status { get; set; }
        public string PicUrl { get; set; }
        public int IsEncrypt { get; set; }
        public int VideoLevel { get; set; }
        public bool RelatedIpc { get; set; }
    }
}
