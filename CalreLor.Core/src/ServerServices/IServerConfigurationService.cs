/*
 * Declares two asynchronous server configuration lookups, one by install id and one by country
 * code.
 */
using System.Threading.Tasks;

namespace CalreLor.Core.ServerServices
{
    public interface IServerConfigurationService
    {
        Task<ServerConfiguration> GetConfiguration(string installId);

        Task<ServerConfiguration> GetConfigurationForCountry(string countryCode);
    }
}
