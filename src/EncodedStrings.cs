// Stand-in: the plugin's string decoder is not part of these sources. It decodes nothing and
// hands the text back as it is.
namespace MelveVo.Plugin.Misc.ProductBundles;

public static class EncodedStrings
{
    public static string Decode(string text, int key) => text;
}
