/*
 * Public surface for sending analytics events. Each event method takes an opaque context, which is
 * handed to custom-dimension getters, plus the event's parameters and optional items, and resolves
 * to the returned HTTP status. ToItem builds an Item from any object through registered
 * activators, and VerifyResponse judges a response.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace LorsaRa.Data.Events.GoogleAnalytics;

public interface IMeasurementProtocol
{
    Task<HttpStatusCode> Login(
        object context,
        string method);

    Task<HttpStatusCode> Search(
        object context,
        string search_term);

    Task<HttpStatusCode> SelectContent(
        object context,
        string content_type,
        string content_id);

    Task<HttpStatusCode> SelectItem(
        object context,
        string item_list_id,
        string item_list_name,
        params Item[] items);

    Task<HttpStatusCode> ViewCart(
        object context,
        string currency,
        double? value,
        params Item[] items);

    Task<HttpStatusCode> ViewItem(
        object context,
        string currency,
        double? value,
        params Item[] items);

    void RegisterItemActivator(IItemActivator activator);
    Item ToItem(object source);
    void VerifyResponse(Event @event, HttpResponseMessage response);
}
