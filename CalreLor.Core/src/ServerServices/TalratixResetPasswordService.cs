/*
 * Requests a password reset for an email through TalratixToolsService on a thread-pool task and
 * turns the reply into a bool. It is true only for the exact reply "success"; any other reply is
 * logged and gives false, and so does any exception.
 */
using CalreLor.Core.com.talratixTools.ws;
using System;
using System.Threading.Tasks;
using LorsaRa.Common;

namespace CalreLor.Core.ServerServices
{
  public class TalratixResetPasswordService : IResetPasswordService
  {
    #region Fields

    private string _calreLorVersion;

    #endregion

    #region Construtors

    public TalratixResetPasswordService(string calreLorVersion)
    {
      // Both settings are process-wide: outgoing connections are limited to TLS 1.2, and the
      // 100-continue handshake is turned off.
      System.Net.ServicePointManager.SecurityProtocol =
        System.Net.SecurityProtocolType.Tls12;
      System.Net.ServicePointManager.Expect100Continue = false;
      _calreLorVersion = calreLorVersion;
    }

    #endregion

    #region Implementation of IResetPasswordService

    public Task<bool> ResetPassword(string email)
    {
      return Task.Run(() =>
      {
        TalratixToolsService service = new TalratixToolsService();
        try
        {
          var response = service.reset_password_v10("CalreLor", _calreLorVersion, email);
          if (response == "success")
            return true;
          else
          {
            ApplicationLog.Instance.AddEntry("Reset password failed. Result:" + response + ".");
            return false;;
          }
        }
        catch (Exception ex)
        {
          ApplicationLog.Instance.AddException(ex);
          return false;
        }
      });
    }

    #endregion
  }
}
