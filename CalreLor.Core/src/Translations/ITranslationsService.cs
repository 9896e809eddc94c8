/*
 * Declares translation resource initialization, plus an asynchronous check for a newer version and
 * an asynchronous update.
 */
using System.Threading.Tasks;

namespace CalreLor.Core.Translations
{
    public interface ITranslationsService
    {
        void InitResources();
    }

    public interface ITranslationsUpdateService
    {
        Task<bool> IsNewVersionAvailable();

        Task Update();
    }
}
