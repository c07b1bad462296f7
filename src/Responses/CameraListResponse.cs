/*
 * One camera entry from a page of the camera list, filled from each data array item by camelCase
 * name matching.
 */
namespace VelraTro.OpenYS.Responses
{
    public class CameraListResponse
    {
        public string DeviceSerial { get; set; }
        public int ChannelNo { get; set; }
        public string ChannelName { get; set; }
        public int Status { get; set; }
        public string PicUrl { get; set; }
        public int IsEncrypt { get; set; }
        public int VideoLevel { get; set; }
        public int Permission { get; set; }
    }
}
