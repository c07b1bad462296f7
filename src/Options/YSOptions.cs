namespace VelraTro.OpenYS.Options
{
    /// <summary>
    /// The platform's address and the app's credentials.
    /// </summary>
    public class YSOptions
    {
        public YSOptions()
        {
        }

        public YSOptions(YSOptions options)
        {
            Domain = options.Domain;
            AppKey = options.AppKey;
            AppSecret = options.AppSecret;
        }

        /// <summary>
        /// Base address of the "ys_backchannel" client; the endpoints' relative paths resolve against it.
        /// </summary>
        public string Domain { get; set; }

        public string AppKey { get; set; }

        public string AppSecret { get; set; }
    }
}
