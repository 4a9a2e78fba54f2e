// Stand-in of the host's theme context: the stand-in shop has one theme, "DefaultClean".
namespace Nop.Services.Themes;

public interface IThemeContext
{
    Task<string> GetWorkingThemeNameAsync();
}

public class ThemeContext : IThemeContext
{
    public Task<string> GetWorkingThemeNameAsync() => Task.FromResult("DefaultClean");
}
