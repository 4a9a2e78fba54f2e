/*
 * Provides plugin-wide constants: a release number, a literal configuration route, a fixed date,
 * and several names plus a folder that are decoded from stored strings. Nothing is cached, so
 * every property is recomputed on each read.
 */
using System;

namespace MelveVo.Plugin.Misc.ProductBundles;

public static class PluginLog
{
    public const Int32 ReleaseVersion = 100;

    /// <summary>
    /// Each read calls EncodedStrings.Decode again with its string and number.
    /// </summary>
    public static String SystemName => EncodedStrings.Decode("buL0DK3YGzI7SSIbZDB9YZSscYNOliRLJ+m97pkQ/lzgf/1DWuf2ikIOZjcIfCEOfIO8M8hrKESbLfBjnDuJyw==", 59289);
    public static String SystemName2 => EncodedStrings.Decode("buL0DK3YGzI7SSIbZDB9YZSscYNOliRLJ+m97pkQ/lwvSt9ZWkkbVSuK8SartG9EAVg4K5Dcy2ZAl6N+qhPBFQ==", 61908);
    public static String SystemName2All => EncodedStrings.Decode("buL0DK3YGzI7SSIbZDB9YZSscYNOliRLJ+m97pkQ/lw5I4WB5tFse6G49Ng2UP+H", 59947);
    public static String SystemName3 => EncodedStrings.Decode("buL0DK3YGzI7SSIbZDB9YZSscYNOliRLJ+m97pkQ/lw6WA1akoqxZmJ+GuGQQY5IB7Gr+xkPiibrnPLjx6sfhA==", 61763);
    public static String ConfigurationRoute => "Admin/ProductBundlesSettings/Configure";
    public static String Folder => EncodedStrings.Decode("buL0DK3YGzI7SSIbZDB9YZSscYNOliRLJ+m97pkQ/lw15CtMvU5N7JT7zjLMwOcR", 59966);

    /// <summary>
    /// Builds a new DateTime per read; its Kind is Unspecified.
    /// </summary>
    public static DateTime NopCommerceReleaseDate => new DateTime(2026, 10, 27);
}
