// Stand-in of the host's schedule tasks: the task contract and the service over the ScheduleTask table.
using Nop.Core.Domain.ScheduleTasks;
using Nop.Data;

namespace Nop.Services.ScheduleTasks;

public interface IScheduleTask
{
    Task ExecuteAsync();
}

/// <summary>
/// Declares only part of the nopCommerce contract; the real interface also has GetTaskByIdAsync.
/// </summary>
public interface IScheduleTaskService
{
    Task<ScheduleTask> GetTaskByTypeAsync(string type);

    /// <param name="showHidden">True to include the disabled tasks</param>
    Task<IList<ScheduleTask>> GetAllTasksAsync(bool showHidden = false);

    Task InsertTaskAsync(ScheduleTask task);

    Task UpdateTaskAsync(ScheduleTask task);

    Task DeleteTaskAsync(ScheduleTask task);
}

public class ScheduleTaskService : IScheduleTaskService
{
    private readonly IRepository<ScheduleTask> _taskRepository;

    public ScheduleTaskService(IRepository<ScheduleTask> taskRepository)
    {
        _taskRepository = taskRepository;
    }

    public async Task<ScheduleTask> GetTaskByTypeAsync(string type)
    {
        if (string.IsNullOrWhiteSpace(type))
            return null;

        // The type is trimmed before matching here, whereas nopCommerce compares it as given.
        type = type.Trim();

        return await _taskRepository.Table
            .Where(task => task.Type == type)
            .OrderByDescending(task => task.Id)
            .FirstOrDefaultAsync();
    }

    public Task<IList<ScheduleTask>> GetAllTasksAsync(bool showHidden = false)
    {
        return _taskRepository.GetAllAsync(query => query
            .Where(task => showHidden || task.Enabled)
            .OrderByDescending(task => task.Seconds));
    }

    public async Task InsertTaskAsync(ScheduleTask task)
    {
        ArgumentNullException.ThrowIfNull(task);

        if (task.Enabled && !task.LastEnabledUtc.HasValue)
            task.LastEnabledUtc = DateTime.UtcNow;

        await _taskRepository.InsertAsync(task, false);
    }

    public Task UpdateTaskAsync(ScheduleTask task)
    {
        return _taskRepository.UpdateAsync(task, false);
    }

    public Task DeleteTaskAsync(ScheduleTask task)
    {
        return _taskRepository.DeleteAsync(task, false);
    }
}
