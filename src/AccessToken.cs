/*
 * Holds an access token with its expiry as a Unix millisecond timestamp, converted to local time
 * so IsExpired compares against the local clock.
 */
using System;

namespace VelraTro.OpenYS
{
    [Serializable]
    public class AccessToken
    {
        public AccessToken(string value, long expireTimeStamp)
        {
            Value = value;
            ExpireTimeStamp = expireTimeStamp;
        }

        public string Value { get; set; }

        public long ExpireTimeStamp { get; set; }

        public DateTime ExpireTime => DateTimeOffset.FromUnixTimeMilliseconds(ExpireTimeStamp).LocalDateTime;

        public bool IsExpired => DateTime.Now > ExpireTime;
    }
}
