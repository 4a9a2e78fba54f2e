/*
 * Entity classes for the two bundle tables. Each ProductBundle row belongs to one ProductId and
 * holds the pricing settings. ProductBundleItem rows link a bundle to component products, with a
 * quantity and a display order.
 */
using System;
using Nop.Core;

namespace MelveVo.Plugin.Misc.ProductBundles.Domain;

public class ProductBundle : BaseEntity
{
    public int ProductId { get; set; }

    public int PriceModeId { get; set; }

    public decimal DiscountPercent { get; set; }

    public bool SetOldPriceToSum { get; set; }

    public DateTime CreatedOnUtc { get; set; }

    public DateTime UpdatedOnUtc { get; set; }
}

public class ProductBundleItem : BaseEntity
{
    public int ProductBundleId { get; set; }

    public int ComponentProductId { get; set; }

    public int Quantity { get; set; }

    public int DisplayOrder { get; set; }
}
