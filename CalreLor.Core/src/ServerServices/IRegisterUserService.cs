/*
 * Declares asynchronous user registration from personal details, country code, email and password,
 * yielding a RegistrationResult.
 */
using System.Threading.Tasks;

namespace CalreLor.Core.ServerServices
{
    public interface IRegisterUserService
    {
        Task<RegistrationResult> Register(bool female, string firstName, string lastName, string countryCode, string email, string password);
    }
}
