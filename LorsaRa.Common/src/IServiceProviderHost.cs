/*
 * Declares a host of a service collection and its built provider, with a rebuild call and events
 * for before a build and for a provider change.
 */
using Microsoft.Extensions.DependencyInjection;
using System;

namespace LorsaRa.Common
{
    public interface IServiceProviderHost
    {
        event EventHandler<ServiceCollection> BeforeServiceProviderBuild;
        event EventHandler<IServiceProvider> ServiceProviderChanged;
        IServiceProvider ServiceProvider { get; }
        ServiceCollection ServiceCollection { get; }

        void RebuildServiceProvider();
    }
}
