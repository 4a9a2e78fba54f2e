// Stand-in of the host's widget zone names: the admin product page block and the shop product page zones.
namespace Nop.Web.Framework.Infrastructure;

/// <summary>
/// Only one of the nopCommerce admin widget zones is declared here.
/// </summary>
public static class AdminWidgetZones
{
    public static string ProductDetailsBlock => "admin_product_details_block";
}

/// <summary>
/// Only the product details zones of the nopCommerce public widget zones are declared here.
/// </summary>
public static class PublicWidgetZones
{
    public static string ProductDetailsTop => "productdetails_top";

    public static string ProductDetailsAfterBreadcrumb => "productdetails_after_breadcrumb";

    public static string ProductDetailsBeforePictures => "productdetails_before_pictures";

    public static string ProductDetailsAfterPictures => "productdetails_after_pictures";

    public static string ProductDetailsOverviewTop => "productdetails_overview_top";

    public static string ProductDetailsInsideOverviewButtonsBefore => "productdetails_inside_overview_buttons_before";

    public static string ProductDetailsInsideOverviewButtonsAfter => "productdetails_inside_overview_buttons_after";

    public static string ProductDetailsOverviewBottom => "productdetails_overview_bottom";

    public static string ProductDetailsEssentialTop => "productdetails_essential_top";

    public static string ProductDetailsEssentialBottom => "productdetails_essential_bottom";

    public static string ProductDetailsBeforeCollateral => "productdetails_before_collateral";

    public static string ProductDetailsBottom => "productdetails_bottom";
}
