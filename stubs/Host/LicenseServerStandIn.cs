// Stand-in of the licence server: the example host answers every request under /license-server/ with
// 403 and "licence refused"; it always refuses.
namespace Host;

public static class LicenseServerStandIn
{
    public const string Path = "/license-server/";

    public static IEndpointRouteBuilder MapLicenseServerStandIn(this IEndpointRouteBuilder endpoints)
    {
        var group = endpoints.MapGroup(Path);
        group.Map("/", Refuse);
        group.Map("/{**rest}", Refuse);

        return endpoints;
    }

    private static IResult Refuse()
    {
        return Results.Text("licence refused", "text/plain", statusCode: StatusCodes.Status403Forbidden);
    }
}
