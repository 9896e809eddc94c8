/*
 * Declares an asynchronous password reset by email address that yields a boolean.
 */
using System.Threading.Tasks;

namespace CalreLor.Core.ServerServices
{
    public interface IResetPasswordService
    {
        Task<bool> ResetPassword(string email);
    }
}
