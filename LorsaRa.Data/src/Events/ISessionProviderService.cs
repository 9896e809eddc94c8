/*
 * Supplies the client id, user id and ad flag for each PostBody.
 */
namespace LorsaRa.Data.Events;

public interface ISessionProviderService
{
    string GetClientId();
    string GetUserId();
    bool NonPersonalizedAds();
}
