/*
 * Holds the connection settings for an FTP server: host, credentials, SSL use and proxy, all fixed
 * at construction.
 */
using System.Net;

namespace LorsaRa.Data.FTP;

public struct FTPSettings
{
  public FTPSettings(
    string host,
    string userName,
    string password,
    bool useSsl,
    IWebProxy proxy)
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
