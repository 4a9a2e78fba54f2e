// Stand-in of the host's area names.
namespace Nop.Web.Framework;

public static class AreaNames
{
    public const string ADMIN = "Admin";
}
