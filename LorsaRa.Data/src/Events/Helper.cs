/*
 * Registers the measurement protocol client as a singleton in the dependency injection container.
 */
namespace LorsaRa.Data.Events;

using System;
using LorsaRa.Common;

using GoogleAnalytics;

using Http;

using Microsoft.Extensions.DependencyInjection;

public static class Helper
{
	public static IServiceCollection AddMeasurementProtocol(this IServiceCollection services, Action<MeasurementProtocolOptions> configureOptions)
	{
		ValidationHelper.ValidateNonNullArgument(services);
		ValidationHelper.ValidateNonNullArgument(configureOptions);

		var options = new MeasurementProtocolOptions();
		// The options callback runs once, at registration time. The factory then captures that
		// same options instance for the singleton.
		configureOptions(options);
    services.AddSingleton<IMeasurementProtocol>(sp =>
                                                {
                                                  // GetService returns null for an unregistered HTTP
                                                  // or session service instead of throwing.
                                                  // GetServices gathers every registered item
                                                  // activator.
                                                  return new MeasurementProtocol(sp.GetService<IHttpWebService>(),
                                                                                 sp.GetService<ISessionProviderService>(),
                                                                                 sp.GetServices<IItemActivator>(),
                                                                                 options);
    });
    return services;
	}
}
