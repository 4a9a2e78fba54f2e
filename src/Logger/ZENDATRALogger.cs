global using FNSLogger = MelveVo.Plugin.Misc.ProductBundles.Logger.ZENDATRALogger;

using System.Text;

namespace MelveVo.Plugin.Misc.ProductBundles.Logger;

/// <summary>
/// Writes the plugin's diagnostic messages to its own log file (App_Data/MelveVo.ProductBundles.log).
/// </summary>
public class ZENDATRALogger
{
    private static readonly SemaphoreSlim _fileLock = new(1, 1);
    private readonly bool _append;

    /// <param name="append">True to add each message to the file, false to keep only the last one</param>
    public ZENDATRALogger(bool append)
    {
        _append = append;
    }

    public string GetLogFilePath()
    {
        return Path.Combine(AppContext.BaseDirectory, "App_Data", "MelveVo.ProductBundles.log");
    }

    public async Task LogMessageAsync(string message)
    {
        var path = GetLogFilePath();
        var line = $"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss} {message}{Environment.NewLine}";

        await _fileLock.WaitAsync();
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            if (_append)
                await File.AppendAllTextAsync(path, line, Encoding.UTF8);
            else
                await File.WriteAllTextAsync(path, line, Encoding.UTF8);
        }
        finally
        {
            _fileLock.Release();
        }
    }

    /// <returns>The log file's content, or null when nothing was logged yet</returns>
    public async Task<byte[]> ReadAllBytesAsync()
    {
        var path = GetLogFilePath();

        return File.Exists(path) ? await File.ReadAllBytesAsync(path) : null;
    }

    public void ClearLogFile()
    {
        _fileLock.Wait();
        try
        {
            if (File.Exists(GetLogFilePath()))
                File.Delete(GetLogFilePath());
        }
        finally
        {
            _fileLock.Release();
        }
    }
}
