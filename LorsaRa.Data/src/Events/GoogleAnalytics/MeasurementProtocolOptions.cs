/*
 * Holds the settings that MeasurementProtocol reads for each request, plus per-event custom
 * dimensions. A custom dimension is a getter function that derives an extra event parameter from
 * the context object passed with each event.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common;

namespace LorsaRa.Data.Events.GoogleAnalytics;

public class MeasurementProtocolOptions
{
    /// <summary>
    /// Keyed by event name with the default case-sensitive string comparer; each entry lists
    /// parameter names with their getters in registration order.
    /// </summary>
    private Dictionary<string, List<(string eventParameter, Func<object, object> getValue)>> _customDimensions = [];

    public string ApiSecret { get; set; }
    public bool EnableDebugMode { get; set; }
    public string Endpoint { get; set; }
    public string Host { get; set; }
    public bool LogEverything { get; set; }
    public string MeasurementId { get; set; }
    public bool RegisterDynamicItemActivator { get; set; }
    public bool ThrowOnError { get; set; }
    public string ValidationEndpoint { get; set; }

    public void RegisterCustomDimension(
        string forEvent,
        string eventParamenter,
        Func<object, object> getValue)
    {
        // Duplicates are kept; if two entries share a parameter name, the later non-null value
        // wins in SetupEvent.
        if (!_customDimensions.TryGetValue(forEvent, out var dimensions))
        {
            dimensions = [];
            _customDimensions.Add(forEvent, dimensions);
        }
        dimensions.Add((eventParamenter, getValue));
    }

    public void SetupEvent(
        object context,
        Event @event)
    {
        try
        {
            // Events without a name or without registered dimensions are left unchanged.
            if((@event?.name != null) &&
                _customDimensions.TryGetValue(@event.name, out var customParameters) &&
                customParameters?.Count > 0)
            {
                foreach (var dimension in customParameters)
                {
                    var eventParameter = dimension.eventParameter;
                    if (!string.IsNullOrEmpty(eventParameter))
                    {
                        var value = dimension.getValue.Invoke(context);
                        if (value != null)
                        {
                            @event[eventParameter] = value;
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // A throwing getter stops the remaining dimensions; the exception is rethrown or
            // logged according to ThrowOnError.
            if (ThrowOnError)
            {
                throw;
            }
            else
            {
                ApplicationLog.Instance.AddException(ex);
            }
        }
    }
}
