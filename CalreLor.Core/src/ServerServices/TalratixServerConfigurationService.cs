/*
 * Fetches tool configuration from TalratixToolsService either by install id or anonymously by
 * country code, each on a thread-pool task. Both paths pass the returned key/value array through
 * FillServerConfiguration to fill a new ServerConfiguration. Any exception is logged and yields
 * null. The constructor also sets process-wide TLS 1.2 and turns off 100-continue.
 */
using CalreLor.Core.com.talratixTools.ws;
using System;
using System.Linq;
using System.Threading.Tasks;
using LorsaRa.Common;

namespace CalreLor.Core.ServerServices
{
  public class TalratixServerConfigurationService : IServerConfigurationService
  {
    #region Fields

    private string _toolName;
    private string _toolVersion;

    #endregion

    #region Construtors

    /// <summary>
    /// The defaults give the tool name and version sent in the install-id lookup; the country
    /// lookup uses only the version.
    /// </summary>
    public TalratixServerConfigurationService(string toolName = "CalreLor", string version = "4.1")
    {
      System.Net.ServicePointManager.SecurityProtocol =
        System.Net.SecurityProtocolType.Tls12;
      System.Net.ServicePointManager.Expect100Continue = false;
      _toolName = toolName;
      _toolVersion = version;

    }

    #endregion

    #region Implementation of IServerConfigurationService

    public Task<ServerConfiguration> GetConfiguration(string installId)
    {
      return Task.Run(() =>
      {
        try
        {
          // A new service proxy is created for each call.
          TalratixToolsService service = new TalratixToolsService();

          // Of the outputs, only configMap is mapped into the result.
          service.get_tool_config_v10(_toolName, _toolVersion, installId,
  out var term, out var eula, out var language, out var name, out var configMap);

          var res = new ServerConfiguration();
          FillServerConfiguration(configMap, res);
          return res;
        }
        catch (Exception ex)
        {
          ApplicationLog.Instance.AddException(ex);
          return null;
        }
      });
    }

    public Task<ServerConfiguration> GetConfigurationForCountry(string countryCode)
    {
      return Task.Run(() =>
      {
        try
        {
          TalratixToolsService service = new TalratixToolsService();

          // The anonymous lookup always sends the fixed tool name "CalreLor" rather than
          // _toolName.
          service.get_anonymous_tool_config_v10("CalreLor", _toolVersion,
            countryCode, null, out var term, out var eula, out var language, out var name,
            out var configMap);

          var res = new ServerConfiguration();
          FillServerConfiguration(configMap, res);
          return res;
        }
        catch (Exception ex)
        {
          ApplicationLog.Instance.AddException(ex);
          return null;
        }
      });
    }

    /// <summary>
    /// Copies known keys into the target's properties. Each lookup takes the first entry with that
    /// exact key, so a missing key leaves the property null and a duplicated key keeps its first
    /// value.
    /// </summary>
    private static void FillServerConfiguration(configMapEntry[] configMap, 
      ServerConfiguration serverConfiguration)
    {
      ValidationHelper.ValidateNonNullArgument(serverConfiguration, "serverConfiguration");
      ValidationHelper.ValidateNonNullArgument(configMap, "configMap");

      serverConfiguration.CountryShortcut = configMap.FirstOrDefault(i => i.key == "country")?.value;
      serverConfiguration.TermsOfUse = configMap.FirstOrDefault(i => i.key == "terms_of_use")?.value;
      serverConfiguration.GeneralTerms = configMap.FirstOrDefault(i => i.key == "general_terms")?.value;
      serverConfiguration.SupportEmail = configMap.FirstOrDefault(i => i.key == "support_email")?.value;
      serverConfiguration.Email = configMap.FirstOrDefault(i => i.key == "contact_email")?.value;
      serverConfiguration.WebShopPage = configMap.FirstOrDefault(i => i.key == "shop")?.value;
      serverConfiguration.WebPageSearch = configMap.FirstOrDefault(i => i.key == "shop_search")?.value;
      serverConfiguration.FirstName = configMap.FirstOrDefault(i => i.key == "user.firstname")?.value;
      serverConfiguration.LastName = configMap.FirstOrDefault(i => i.key == "user.lastname")?.value;
      // This one matches by prefix rather than by exact key and skips empty values. With
      // company.name.1 empty and company.name.2 set, the second entry is chosen.
      serverConfiguration.CompanyName = configMap.FirstOrDefault(i =>
        i.key != null && i.key.StartsWith("company.name") && !string.IsNullOrEmpty(i.value))?.value;
      serverConfiguration.UserEmail = configMap.FirstOrDefault(i => i.key == "user.email")?.value;
      serverConfiguration.UserPhone = configMap.FirstOrDefault(i => i.key == "user.billing.telephone")?.value;
      serverConfiguration.UserCity = configMap.FirstOrDefault(i => i.key == "user.billing.city")?.value;
      serverConfiguration.UserZipCode = configMap.FirstOrDefault(i => i.key == "user.billing.postcode")?.value;
      serverConfiguration.UserStreet = configMap.FirstOrDefault(i => i.key == "user.billing.street")?.value;

      serverConfiguration.DatabaseFilePath = configMap.FirstOrDefault(i => i.key == "cad_xml")?.value;
      serverConfiguration.TutorialVideo = configMap.FirstOrDefault(i => i.key == "Tutorial-Video")?.value;
      serverConfiguration.GDPRTerms = configMap.FirstOrDefault(i => i.key == "data_protection")?.value;

      // Video is set only when introvideo is non-empty; otherwise it keeps its prior value.
      var introvideo = configMap.FirstOrDefault(i => i.key == "introvideo")?.value;
      if (!String.IsNullOrEmpty(introvideo))
      {
        var video = introvideo.Replace("watch?v=", "embed/");
        if (video.StartsWith("www"))
          serverConfiguration.Video = "https://" + video + "?html5=1";
        else
          serverConfiguration.Video = video + "?html5=1";
      }
    }

    #endregion
  }
}
