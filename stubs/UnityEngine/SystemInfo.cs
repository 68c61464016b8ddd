// Stand-in for UnityEngine.SystemInfo: the device's id, a stable value derived from the machine name.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes("device:" + Environment.MachineName));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }

        public static string deviceModel { get { return "Unity player stand-in"; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
    }
}
