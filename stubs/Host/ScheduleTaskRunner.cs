// The example host standing in for the shop: runs each enabled schedule task every Seconds, in its own
// scope, creating the task by its Type name from the loaded assemblies, and records its start, end and success.
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Infrastructure;
using Nop.Services.ScheduleTasks;

namespace Host;

public class ScheduleTaskRunner : BackgroundService
{
    private static readonly TimeSpan Tick = TimeSpan.FromSeconds(1);

    private readonly HostPlugins _plugins;
    private readonly ILogger<ScheduleTaskRunner> _logger;

    public ScheduleTaskRunner(HostPlugins plugins, ILogger<ScheduleTaskRunner> logger)
    {
        _plugins = plugins;
        _logger = logger;
    }

    /// <summary>
    /// This stub runs due tasks in process, one after another, on a one-second poll, unlike
    /// nopCommerce, whose task threads trigger each task through an HTTP request to the store.
    /// </summary>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        using var timer = new PeriodicTimer(Tick);
        while (await timer.WaitForNextTickAsync(stoppingToken))
        {
            IList<ScheduleTask> tasks;
            try
            {
                using var scope = EngineContext.Current.BeginScope();
                tasks = await scope.ServiceProvider.GetRequiredService<IScheduleTaskService>().GetAllTasksAsync();
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Reading the schedule tasks failed.");
                continue;
            }

            var now = DateTime.UtcNow;
            foreach (var task in tasks.Where(task => task.Enabled))
            {
                if (task.LastStartUtc is { } lastStart && now - lastStart < TimeSpan.FromSeconds(Math.Max(task.Seconds, 1)))
                    continue;

                await RunAsync(task.Id);
            }
        }
    }

    /// <summary>Runs one task in its own scope, which is the ambient EngineContext scope meanwhile.</summary>
    private async Task RunAsync(int taskId)
    {
        using var scope = EngineContext.Current.BeginScope();
        var scheduleTaskService = scope.ServiceProvider.GetRequiredService<IScheduleTaskService>();
        var task = (await scheduleTaskService.GetAllTasksAsync()).FirstOrDefault(item => item.Id == taskId);
        if (task == null || !task.Enabled)
            return;

        task.LastStartUtc = DateTime.UtcNow;
        await scheduleTaskService.UpdateTaskAsync(task);

        try
        {
            var type = _plugins.Assemblies.Select(assembly => assembly.GetType(task.Type)).FirstOrDefault(found => found != null)
                ?? Type.GetType(task.Type)
                ?? throw new InvalidOperationException($"The schedule task type {task.Type} is not found.");

            var instance = (IScheduleTask)(scope.ServiceProvider.GetService(type)
                ?? ActivatorUtilities.CreateInstance(scope.ServiceProvider, type));
            await instance.ExecuteAsync();

            task.LastEndUtc = task.LastSuccessUtc = DateTime.UtcNow;
        }
        catch (Exception exception)
        {
            task.LastEndUtc = DateTime.UtcNow;
            if (task.StopOnError)
                task.Enabled = false;
            _logger.LogError(exception, "The schedule task {Name} failed.", task.Name);
        }

        await scheduleTaskService.UpdateTaskAsync(task);
    }
}
