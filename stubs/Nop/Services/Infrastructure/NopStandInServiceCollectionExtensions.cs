// Stand-in of the host's service registration: the data layer, repositories, events, settings,
// localization, logging, plug-ins, schedule tasks, caching and web helpers, then the catalog part.
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Data.Migrations;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;

namespace Nop.Services.Infrastructure;

public static partial class NopStandInServiceCollectionExtensions
{
    /// <summary>
    /// Registers the stand-in services over the SQLite database file, and the settings classes of the stand-in
    /// (AddNopSettings registers those of another assembly). The tables are made by MigrationManager.
    /// </summary>
    public static IServiceCollection AddNopStandIn(this IServiceCollection services, string databaseFilePath)
    {
        services.AddSingleton(services);
        services.AddHttpContextAccessor();

        services.AddSingleton(new NopDataSettings(databaseFilePath));
        services.AddSingleton<MigrationManager>();
        services.AddScoped<NopDataConnection>();
        services.AddScoped(typeof(IRepository<>), typeof(EntityRepository<>));

        services.AddScoped<IEventPublisher, EventPublisher>();
        services.AddScoped<ISettingService, SettingService>();
        services.AddScoped<ILocalizationService, LocalizationService>();
        services.AddScoped<ILanguageService, LanguageService>();
        services.AddScoped<ILogger, DefaultLogger>();
        services.AddSingleton<PluginRegistry>();
        services.AddScoped<IPluginService, PluginService>();
        services.AddScoped<IScheduleTaskService, ScheduleTaskService>();

        services.AddSingleton<IStaticCacheManager, MemoryCacheManager>();
        services.AddSingleton<INopFileProvider>(new NopFileProvider());
        services.AddScoped<IWebHelper, WebHelper>();
        services.AddSingleton<Nop.Services.Themes.IThemeContext, Nop.Services.Themes.ThemeContext>();

        services.AddNopSettings(typeof(NopStandInServiceCollectionExtensions).Assembly);

        AddCatalogServices(services);

        return services;
    }

    /// <summary>Registers each ISettings class of the assembly as a scoped service loaded by ISettingService.</summary>
    public static IServiceCollection AddNopSettings(this IServiceCollection services, Assembly assembly)
    {
        var load = typeof(NopStandInServiceCollectionExtensions).GetMethod(nameof(LoadSettings), BindingFlags.NonPublic | BindingFlags.Static)!;
        foreach (var type in assembly.GetTypes().Where(type => typeof(ISettings).IsAssignableFrom(type)
            && type.IsClass && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) is not null))
        {
            var factory = load.MakeGenericMethod(type).CreateDelegate<Func<IServiceProvider, object>>();
            services.TryAdd(ServiceDescriptor.Scoped(type, factory));
        }

        return services;
    }

    private static object LoadSettings<T>(IServiceProvider serviceProvider) where T : ISettings, new()
    {
        return serviceProvider.GetRequiredService<ISettingService>().LoadSettingAsync<T>().GetAwaiter().GetResult();
    }

    static partial void AddCatalogServices(IServiceCollection services);
}
