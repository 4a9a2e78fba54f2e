// The example host standing in for the shop: registers what the shop finds by reflection in the loaded
// assemblies (settings, event consumers, schedule tasks) and runs the plug-in's INopStartup.
using System.Reflection;
using Nop.Core.Infrastructure;
using Nop.Services.Events;
using Nop.Services.Infrastructure;
using Nop.Services.ScheduleTasks;

namespace Host;

public static class HostServices
{
    /// <summary>
    /// Registers, from each assembly: every ISettings class as a scoped service loaded through ISettingService,
    /// every IConsumer&lt;T&gt; class as a scoped IConsumer&lt;T&gt;, every IScheduleTask class as a scoped service of its own type.
    /// </summary>
    public static IServiceCollection AddHostSettingsConsumersAndTasks(this IServiceCollection services, IEnumerable<Assembly> assemblies)
    {
        foreach (var assembly in assemblies)
        {
            services.AddNopSettings(assembly);

            foreach (var type in assembly.GetTypes().Where(type => type.IsClass && !type.IsAbstract && !type.IsGenericTypeDefinition))
            {
                foreach (var consumer in type.GetInterfaces()
                    .Where(face => face.IsGenericType && face.GetGenericTypeDefinition() == typeof(IConsumer<>)))
                {
                    services.AddScoped(consumer, type);
                }

                if (typeof(IScheduleTask).IsAssignableFrom(type))
                    services.AddScoped(type);
            }
        }

        return services;
    }

    /// <summary>Calls ConfigureServices of each INopStartup class of the plug-in assembly, in Order.</summary>
    public static IServiceCollection RunPluginStartups(this IServiceCollection services, IConfiguration configuration, Assembly pluginAssembly)
    {
        var startups = pluginAssembly.GetTypes()
            .Where(type => typeof(INopStartup).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract)
            .Select(type => (INopStartup)Activator.CreateInstance(type)!)
            .OrderBy(startup => startup.Order);

        foreach (var startup in startups)
            startup.ConfigureServices(services, configuration);

        return services;
    }
}
