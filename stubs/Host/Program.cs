// The example host standing in for the shop: an ASP.NET Core MVC program that does for the plug-in
// what the shop does, and no more: registers the stand-in services and settings, runs the plug-in's
// INopStartup, registers its event consumers and schedule tasks, installs it on first start, serves its
// pages next to the few host pages it plugs into, and runs the installed schedule tasks.
using System.Globalization;
using Host;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.Extensions.FileProviders;
using Nop.Core.Infrastructure;
using Nop.Services.Infrastructure;
using Nop.Web.Framework.Infrastructure;

CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.InvariantCulture;

// the content root is the output folder: it holds Plugins/MelveVo.Misc.ProductBundles/ (views, plugin.json)
var builder = WebApplication.CreateBuilder(new WebApplicationOptions
{
    Args = args,
    ContentRootPath = AppContext.BaseDirectory
});
var contentRoot = builder.Environment.ContentRootPath;

// settings: "Database" (a path under the content root unless rooted), "LicenseServer:Url"
var databasePath = builder.Configuration["Database"];
if (string.IsNullOrWhiteSpace(databasePath))
    databasePath = "App_Data/host.db";
if (!Path.IsPathRooted(databasePath))
    databasePath = Path.Combine(contentRoot, databasePath);
Directory.CreateDirectory(Path.GetDirectoryName(databasePath)!);

if (string.IsNullOrWhiteSpace(builder.Configuration["LicenseServer:Url"]))
    builder.Configuration["LicenseServer:Url"] = HostPlugins.OwnBaseUrl(builder.Configuration["urls"]) + LicenseServerStandIn.Path.TrimStart('/');

var plugins = HostPlugins.Read(contentRoot);
var services = builder.Services;

services.AddNopStandIn(databasePath);
services.AddNopWebStandIn();
services.AddHostSettingsConsumersAndTasks(plugins.Assemblies);
// after the stand-in's IProductService: the plug-in decorates it
services.RunPluginStartups(builder.Configuration, plugins.PluginAssembly);

services.AddSingleton(plugins);
services.AddScoped<WidgetZones>();
services.AddHostedService<ScheduleTaskRunner>();

services.AddControllersWithViews()
    .ConfigureApplicationPartManager(manager =>
    {
        if (!manager.ApplicationParts.OfType<AssemblyPart>().Any(part => part.Assembly == plugins.PluginAssembly))
            manager.ApplicationParts.Add(new AssemblyPart(plugins.PluginAssembly));
    })
    .AddJsonOptions(options => options.JsonSerializerOptions.PropertyNamingPolicy = null)
    .AddRazorRuntimeCompilation(options =>
    {
        options.FileProviders.Clear();
        options.FileProviders.Add(new PhysicalFileProvider(contentRoot));
    });
services.Configure<RazorViewEngineOptions>(options =>
{
    // the host's admin pages are Views/Admin/{controller}/{action}.cshtml
    options.AreaViewLocationFormats.Insert(0, "/Views/{2}/{1}/{0}.cshtml");
    options.AreaViewLocationFormats.Insert(1, "/Views/{2}/Shared/{0}.cshtml");
    // a view component's view X is also looked for at /Plugins/MelveVo.Misc.ProductBundles/Admin/Views/X.cshtml
    options.ViewLocationExpanders.Add(new PluginViewComponentLocationExpander());
});

var app = builder.Build();

EngineContext.Current.ConfigureServiceProvider(app.Services);
await HostInstaller.InstallAsync(app.Services, plugins);

app.UseRouting();
app.MapLicenseServerStandIn();
app.MapControllerRoute("areas", "{area:exists}/{controller=Home}/{action=Index}/{id?}");
app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");

app.Run();
