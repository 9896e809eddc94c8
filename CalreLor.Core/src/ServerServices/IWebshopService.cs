/*
 * Declares an asynchronous add-to-cart for a switchgear item, using country code, user name and
 * password, and yielding a boolean.
 */
using System.Threading.Tasks;
using System.Web.Services.Protocols;
using LorsaRa.Common;

namespace CalreLor.Core.ServerServices
{
    public interface IWebshopService
    {
        Task<bool> AddToTheCart(string countryCode, string userName, string password, Project.SwitchgearItem switchgearItem);
    }
}
