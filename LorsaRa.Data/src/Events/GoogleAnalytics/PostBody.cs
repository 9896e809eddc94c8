/*
 * JSON body of one Measurement Protocol request: identifiers, ad flag, timestamp and a list of
 * events, named by the attributes below.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LorsaRa.Data.Events.GoogleAnalytics;

public class PostBody
{
    /// <summary>
    /// Session values are read once, when the body is built.
    /// </summary>
    public PostBody(
        ISessionProviderService sessionProviderService,
        params Event[] events)
        : this(events)
    {
        ClientId = sessionProviderService.GetClientId();
        UserId = sessionProviderService.GetUserId();
        NonPersonalizedAds = sessionProviderService.NonPersonalizedAds();
    }

    public PostBody(
        params Event[] events)
    {
        SetTimeStamp(DateTime.UtcNow);
        // The events array is copied; a null or empty array gives an empty list.
        Events = events?.Length > 0
            ? [.. events]
            : [];
    }

    [JsonPropertyName("client_id")]
    public string ClientId { get; set; }

    [JsonPropertyName("events")]
    public IList<Event> Events { get; }

    [JsonPropertyName("non_personalized_ads")]
    public bool NonPersonalizedAds { get; set; }

    [JsonPropertyName("user_id")]
    public string UserId { get; set; }

    [JsonPropertyName("timestamp_micros")]
    public long TimeStamp { get; set; }


    public void AddEvent(Event @event)
    {
        Events.Add(@event);
    }

    public void SetTimeStamp(DateTime fromDate)
    {
        var ts = fromDate - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // Microseconds since the Unix epoch, with milliseconds truncated first: 1.5 s after the
        // epoch gives 1500 ms and then 1,500,000.
        TimeStamp = (long)ts.TotalMilliseconds * 1000;
    }
}
