// Stand-in of the host's display name attribute: the label is the locale resource text of the key.
using System.ComponentModel;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace Nop.Web.Framework.Mvc.ModelBinding;

public sealed class NopResourceDisplayNameAttribute : DisplayNameAttribute
{
    public NopResourceDisplayNameAttribute(string resourceKey) : base(resourceKey)
    {
        ResourceKey = resourceKey;
    }

    public string ResourceKey { get; }

    /// <summary>The resource text from ILocalizationService, or the key when there is none.</summary>
    public override string DisplayName
    {
        get
        {
            try
            {
                var text = EngineContext.Current.Resolve<ILocalizationService>()
                    .GetResourceAsync(ResourceKey).GetAwaiter().GetResult();

                return string.IsNullOrEmpty(text) ? ResourceKey : text;
            }
            catch (Exception)
            {
                return ResourceKey;
            }
        }
    }
}
