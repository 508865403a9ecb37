/*
 * Registers the updater, the two configuration services and the update form in a dependency
 * injection container, and builds the provider that Program resolves them from.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using SmartOrders.SmartUpdate.Config;
using SmartOrders.SmartUpdate.Forms;
using SmartOrders.SmartUpdate.Services;

namespace SmartOrders.SmartUpdate
{
    internal static class Bootstrapper
    {
        public static IServiceProvider CreateContainer()
        {
            ServiceCollection services = new ServiceCollection();

            services.AddScoped<ILiveUpdater, LiveUpdater>();
            services.AddScoped<ISOConfig, SOConfig>();
            services.AddScoped<ISmartUpdateConfig, SmartUpdateConfig>();
            services.AddScoped<IForm, UpdateForm>();

            // Scoped services resolved straight from this root provider behave as one shared
            // instance per registration.
            return services.BuildServiceProvider();
        }
    }
}
