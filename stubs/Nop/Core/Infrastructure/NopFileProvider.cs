// Stand-in of the host's file provider: maps "~/x" and "/x" under the host's content root.
namespace Nop.Core.Infrastructure;

public interface INopFileProvider
{
    string MapPath(string path);

    bool FileExists(string filePath);

    string GetFileName(string path);
}

public class NopFileProvider : INopFileProvider
{
    public NopFileProvider(string contentRootPath = null)
    {
        ContentRootPath = contentRootPath ?? AppContext.BaseDirectory;
    }

    /// <summary>The folder that "~/" and "/" stand for.</summary>
    public string ContentRootPath { get; set; }

    public string MapPath(string path)
    {
        path = (path ?? string.Empty).TrimStart('~').TrimStart('/', '\\').Replace('/', Path.DirectorySeparatorChar);

        return Path.Combine(ContentRootPath, path);
    }

    public bool FileExists(string filePath)
    {
        return File.Exists(filePath);
    }

    public string GetFileName(string path)
    {
        return Path.GetFileName(path);
    }
}
