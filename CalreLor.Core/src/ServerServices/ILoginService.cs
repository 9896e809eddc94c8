/*
 * Declares an asynchronous login by user name and password that yields a string.
 */
using System.Threading.Tasks;

namespace CalreLor.Core.ServerServices
{
    public interface ILoginService
    {
        Task<string> Login(string userName, string password);
    }
}
