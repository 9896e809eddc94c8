/*
 * Sends analytics events over the Measurement Protocol. Each public event method builds an Event
 * with its name and parameters and hands it to SendEvent. SendEvent lets the options add custom
 * dimensions drawn from the context, builds the request URI, wraps the event in a PostBody stamped
 * with session identifiers and the current time, posts it as JSON through IHttpWebService, and
 * passes the response to VerifyResponse. Failures are either logged or thrown, as ThrowOnError
 * selects. ToItem separately converts arbitrary objects into Items by running them through the
 * activator list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LorsaRa.Common;
using LorsaRa.Data.Events.GoogleAnalytics;
using LorsaRa.Data.Http;

namespace LorsaRa.Data.Events.GoogleAnalytics;

public class MeasurementProtocol : IMeasurementProtocol
{
    private MeasurementProtocolOptions _options;
    /// <summary>
    /// Activators in run order: the injected ones first, then DynamicItemActivator if enabled, then
    /// any added through RegisterItemActivator.
    /// </summary>
    private IList<IItemActivator> _itemActivators;
    private ISessionProviderService _sessionProviderService;
    private IHttpWebService _httpWebService;

    public MeasurementProtocol(
        IHttpWebService httpWebService,
        ISessionProviderService sessionProviderService,
        IEnumerable<IItemActivator> itemActivators,
        MeasurementProtocolOptions options)
    {
        // itemActivators is not checked; a null or empty value gives an empty list in Setup.
        ValidationHelper.ValidateNonNullArgument(httpWebService);
        ValidationHelper.ValidateNonNullArgument(sessionProviderService);
        ValidationHelper.ValidateNonNullArgument(options);

        _httpWebService = httpWebService;
        _sessionProviderService = sessionProviderService;

        Setup(options, itemActivators);
    }

    public Task<HttpStatusCode> Login(
        object context,
        string method)
    {
        var @event = new Event("login");
        @event.SetValue(Event.methodProperty, method);
        return SendEvent(context, @event);
    }

    public Task<HttpStatusCode> Search(
        object context,
        string search_term)
    {
        var @event = new Event("search");
        @event.SetValue(Event.search_termProperty, search_term);
        return SendEvent(context, @event);
    }

    public Task<HttpStatusCode> SelectContent(
        object context,
        string content_type,
        string content_id)
    {
        var @event = new Event("select_content");
        @event.SetValue(Event.content_idProperty, content_id);
        @event.SetValue(Event.content_typeProperty, content_type);
        return SendEvent(context, @event);
    }

    public Task<HttpStatusCode> SelectItem(
        object context,
        string item_list_id,
        string item_list_name,
        params Item[] items)
    {
        var @event = new Event("select_item");
        @event.SetValue(Event.item_list_idProperty, item_list_id);
        @event.SetValue(Event.item_list_nameProperty, item_list_name);
        // Null or empty items leave the event's item list empty; otherwise items are appended in
        // the given order.
        if (items?.Length > 0)
        {
            foreach (var item in items)
            {
                @event.items.Add(item);
            }
        }
        return SendEvent(context, @event);
    }

    public Task<HttpStatusCode> ViewCart(
        object context,
        string currency,
        double? value,
        params Item[] items)
    {
        var @event = new Event("view_cart");
        // Currency is set only together with a value, so a currency passed with a null value is
        // dropped.
        if (value != null)
        {
            @event.SetValue(Event.currencyProperty, currency);
            @event.SetValue(Event.valueProperty, value.Value);
        }
        if (items?.Length > 0)
        {
            foreach (var item in items)
            {
                @event.items.Add(item);
            }
        }
        return SendEvent(context, @event);
    }

    public Task<HttpStatusCode> ViewItem(
        object context,
        string currency,
        double? value,
        params Item[] items)
    {
        var @event = new Event("view_item");
        if (value != null)
        {
            @event.SetValue(Event.currencyProperty, currency);
            @event.SetValue(Event.valueProperty, value.Value);
        }
        if (items?.Length > 0)
        {
            foreach (var item in items)
            {
                @event.items.Add(item);
            }
        }
        return SendEvent(context, @event);
    }

    public void RegisterItemActivator(IItemActivator activator)
    {
        ValidationHelper.ValidateNonNullArgument(activator);
        _itemActivators.Add(activator);
    }

    /// <summary>
    /// Runs every matching activator into one new Item and returns it only if some property ended
    /// up set. If there are no activators, or none set anything, the same message is either thrown
    /// as InvalidOperationException or logged, and in the logged case null is returned.
    /// </summary>
    public Item ToItem(
        object source)
    {
        ValidationHelper.ValidateNonNullArgument(source);

        if (_itemActivators?.Any() == true)
        {
            var item = new Item();
            Activate(source, item);
            if (item.AvailableProperties?.Any() == true)
            {
                return item;
            }
        }

        var message = $"There were no activators to activate an event item from data of {source.GetType().Name} type.";
        if (_options.ThrowOnError)
        {
            throw new InvalidOperationException(message);
        }
        else
        {
            ApplicationLog.Instance.AddEntry(message);
        }
        return null;
    }

    public void VerifyResponse(Event @event, HttpResponseMessage response)
    {
        string error = null;
        if (response == null)
        {
            error = $"There were no response";
        }
        else
        {
            var statusCode = ((int)response.StatusCode).ToString();
            // Success means the code matches the pattern, which in practice is any three-digit
            // code starting with 2. For example, 204 passes, while 404 fails with the message
            // "Response was 404 NotFound".
            if (!Regex.IsMatch(statusCode, @"^2\d{2}|299$"))
            {
                error = $"Response was {statusCode} {response.StatusCode}";
            }
        }

        // Local time in invariant format, used only in the log and error text.
        var timeStamp = DateTime.Now.ToString(CultureInfo.InvariantCulture);
        if (string.IsNullOrEmpty(error))
        {
            if (_options.LogEverything)
            {
                ApplicationLog.Instance.AddEntry($"Event '{@event?.name}' request successfully sent using Measurement Protocol at {timeStamp}");
            }
        }
        else
        {
            error = $"Failed to send event '{@event?.name}' request using Measurement Protocol at {timeStamp}. {error}";
            if (_options.ThrowOnError)
            {
                throw new InvalidOperationException(error);
            }
            else
            {
                ApplicationLog.Instance.AddEntry(error);
            }
        }
    }

    /// <summary>
    /// Every activator that accepts the source writes into the same item. A non-null return value
    /// is fed back through the whole list, so an activator can hand over a derived object for
    /// others to fill in further. Recursion continues as long as some accepting activator returns
    /// data.
    /// </summary>
    private void Activate(object source, Item item)
    {
        foreach (var activator in _itemActivators)
        {
            if (activator?.CanActivate(source) == true)
            {
                var data = activator.Activate(item, source);
                if (data != null)
                {
                    Activate(data, item);
                }
            }
        }
    }

    private async Task<HttpStatusCode> SendEvent(
        object context,
        Event @event)
    {
        // Custom dimensions must be added before the serialization below, or they would be missing
        // from the body.
        _options.SetupEvent(context, @event);

        var host = _options.Host;
        // Debug mode posts to the validation endpoint instead of the regular endpoint.
        var path = _options.EnableDebugMode ? _options.ValidationEndpoint : _options.Endpoint;
        var api_secret = _options.ApiSecret;
        var measurement_id = _options.MeasurementId;
        var uri = $"{host}/{path}?api_secret={api_secret}&measurement_id={measurement_id}";
        // The body carries this single event plus the client id, user id, ad flag and a timestamp
        // taken now.
        var postBody = new PostBody(_sessionProviderService, @event);
        var serializerOptions = new JsonSerializerOptions();
        serializerOptions.WriteIndented = true;
        var bodyAsJson = JsonSerializer.Serialize(postBody, typeof(PostBody), serializerOptions);
        using var request = new HttpRequestMessage(HttpMethod.Post, uri);
        request.Content = new StringContent(bodyAsJson, Encoding.UTF8, "application/json");
        var response = await _httpWebService.SendAsync(request);
        VerifyResponse(@event, response);
        // When no response arrived and VerifyResponse did not throw, the result is default,
        // numeric 0.
        return response?.StatusCode ?? default;
    }

    private void Setup(
        MeasurementProtocolOptions options,
        IEnumerable<IItemActivator> itemActivators)
    {
        // Copies the injected activators into a new list, so later registrations change only this
        // instance's list.
        _itemActivators = itemActivators?.Any() == true
            ? [.. itemActivators]
            : [];

        // The dynamic activator goes after the injected ones, so it runs after them for each
        // source.
        if(options.RegisterDynamicItemActivator)
        {
            _itemActivators.Add(new DynamicItemActivator());
        }

        _options = options;
    }
}
