/*
 * Logs in against the TalratixToolsService web service on a thread-pool task. On success it stores
 * the credentials and session key via DeploymentManager and returns the key. Any exception is
 * logged and yields null instead of a faulted task.
 */
using CalreLor.Core.com.talratixTools.ws;
using System;
using System.Threading.Tasks;
using LorsaRa.Common;

namespace CalreLor.Core.ServerServices
{
  public class TalratixLoginService : ILoginService
  {
    public TalratixLoginService()
	  {
        // This is a process-wide setting: HTTP requests stop sending the Expect: 100-continue
        // header.
        System.Net.ServicePointManager.Expect100Continue = false;
	  }

    #region Implementation of ILoginService

    public Task<string> Login(string userName, string password)
    {
      return Task.Run(() =>
      {
        TalratixToolsService service = new TalratixToolsService();
        try
        {
          var sessionKey = service.register_existing_user_v10(userName, password, 
            "CalreLor");
          DeploymentManager.StoreLoginData(userName, password, sessionKey);
          return sessionKey;
        }
        catch (Exception ex)
        {
          ApplicationLog.Instance.AddException(ex);
          return null;
        }
      });
    }

    #endregion
  }
}
