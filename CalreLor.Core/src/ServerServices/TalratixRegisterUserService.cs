/*
 * Registers a new user through TalratixToolsService on a thread-pool task, sending the tool
 * version given to the constructor. Success stores the email, password and returned install value
 * and yields a successful RegistrationResult. Any exception is logged and returned as a failed
 * result carrying its message.
 */
using CalreLor.Core.com.talratixTools.ws;
using System;
using System.Threading.Tasks;
using LorsaRa.Common;

namespace CalreLor.Core.ServerServices
{
  public class TalratixRegisterUserService : IRegisterUserService
  {
    private string _calreLorVersion;

    public TalratixRegisterUserService(string toolVersion)
    {
      // This affects every request in the process, not just this service.
      System.Net.ServicePointManager.Expect100Continue = false;
      _calreLorVersion = toolVersion;
    }

    public Task<RegistrationResult> Register(bool female, string firstName, 
        string lastName, string countryCode, string email, string password)
    {
      return Task.Run(() =>
      {
        TalratixToolsService service = new TalratixToolsService();
        try
        {
          var userInstall = service.register_new_user_v10(female, firstName, lastName,
            countryCode, email, password, 
            "CalreLor", _calreLorVersion);
          DeploymentManager.StoreLoginData(email, password, userInstall);

          return new RegistrationResult(true, userInstall, null);
        }
        catch (Exception ex)
        {
          ApplicationLog.Instance.AddException(ex);
          return new RegistrationResult(false, null, ex.Message);
        }
      });
    }
  }
}
