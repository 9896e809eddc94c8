/*
 * Immutable bundle of FTP connection values for the Ftp constructor. default(FtpSettings) leaves
 * every string and the proxy null and UseSsl false.
 */
using System.Net;

namespace LorsaRa.Common
{
    public struct FtpSettings
    {
        public FtpSettings(string host, string userName, string password, bool useSsl, IWebProxy proxy)
        {
            Host = host;
            Password = password;
            Proxy = proxy;
            UserName = userName;
            UseSsl = useSsl;
        }
        
        public string Host { get; }

        public string Password { get; }

        public IWebProxy Proxy { get; }

        public bool UseSsl { get; }

        public string UserName { get; }
    }
}
