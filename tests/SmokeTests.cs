namespace ProductBundles.Tests;

[Collection(HostCollection.Name)]
public class SmokeTests(HostFixture host)
{
    [Fact]
    public async Task Starts()
    {
        Assert.True(File.Exists(host.DatabasePath));
        var response = await host.Client().GetAsync("/Admin/ProductBundleAdmin/List");
        Assert.Equal(200, (int)response.StatusCode);
    }
}
