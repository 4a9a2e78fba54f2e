using System.Text;
using Microsoft.Extensions.Configuration;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.ProductBundles;

/// <summary>
/// Licence states that stop the plugin's gated features
/// </summary>
public enum LicenseStatus
{
    Expired,
    TrialExpired
}

/// <summary>
/// Holds the plugin's licence state. It asks the licence server whose address is the host setting
/// LicenseServer:Url; this build holds no licence, so the state stays refused: trial expired while
/// no serial number is set, expired otherwise. The server's answers are kept as errors and debug text.
/// </summary>
public class TestDataPlugin
{
    private static readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(10) };
    private static LicenseStatus? _status;

    private readonly IConfiguration _configuration;
    private readonly ILocalizationService _localizationService;
    private readonly ISettingService _settingService;
    private readonly IWebHelper _webHelper;
    private readonly List<string> _errors = new();
    private readonly StringBuilder _debug = new();

    public TestDataPlugin(IConfiguration configuration,
        ILocalizationService localizationService,
        ISettingService settingService,
        IWebHelper webHelper)
    {
        _configuration = configuration;
        _localizationService = localizationService;
        _settingService = settingService;
        _webHelper = webHelper;
    }

    private async Task AskLicenseServerAsync(string action, string serialNumber)
    {
        var url = _configuration["LicenseServer:Url"];
        if (string.IsNullOrEmpty(url))
        {
            _errors.Add("No licence server is set (LicenseServer:Url).");
            return;
        }

        try
        {
            using var response = await _httpClient.PostAsync(url + action, new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["plugin"] = PluginLog.SystemName,
                ["version"] = PluginLog.ReleaseVersion.ToString(),
                ["serialNumber"] = serialNumber ?? string.Empty,
                ["storeUrl"] = await GetStoreUrlAsync()
            }));
            var answer = await response.Content.ReadAsStringAsync();
            _debug.AppendLine($"{action}: {(int)response.StatusCode} {answer}");
            _errors.Add($"Licence server ({action}): {(int)response.StatusCode} {answer}");
        }
        catch (Exception exception)
        {
            _debug.AppendLine($"{action}: {exception}");
            _errors.Add($"Licence server ({action}) could not be reached: {exception.Message}");
        }
    }

    /// <summary>
    /// Registers the serial number from the settings with the licence server and takes its state
    /// </summary>
    public async Task RefreshRegisterAsync()
    {
        var settings = await _settingService.LoadSettingAsync<ProductBundlesSettings>();
        await AskLicenseServerAsync("register", settings.SerialNumber);

        _status = string.IsNullOrEmpty(settings.SerialNumber) ? LicenseStatus.TrialExpired : LicenseStatus.Expired;
    }

    /// <summary>
    /// Asks the licence server for a new trial period
    /// </summary>
    /// <returns>True when a trial was granted</returns>
    public async Task<bool> RenewTrialPeriodAsync()
    {
        var settings = await _settingService.LoadSettingAsync<ProductBundlesSettings>();
        await AskLicenseServerAsync("trial", settings.SerialNumber);

        return false;
    }

    public async Task<LicenseStatus> GetLicenseStatusAsync()
    {
        if (_status is null)
            await RefreshRegisterAsync();

        return _status.Value;
    }

    public async Task<string> GetMessageAboutLicenceAsync()
    {
        var status = await GetLicenseStatusAsync();

        return await _localizationService.GetResourceAsync(ProductBundlesDefaults.AdminResourcePrefix +
            (status == LicenseStatus.TrialExpired ? "License.Error.DemoPeriod" : "License.Error.General"));
    }

    public Task<string> GetStoreUrlAsync()
    {
        return Task.FromResult(_webHelper.GetStoreLocation());
    }

    /// <returns>The end of the trial period, "-" when there is none</returns>
    public string GetTrialPeriodEnd()
    {
        return "-";
    }

    public bool HasErrors() => _errors.Count > 0;

    public IList<string> GetErrors() => _errors;

    public string GetDebug() => _debug.ToString();
}
