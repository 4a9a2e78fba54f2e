/*
 * Plain data classes for bundle results. BundleCalculation carries stock and price values plus a
 * list of BundleComponentInfo rows. ComponentSnapshot holds one product's catalog values.
 * WarehouseStockTotal pairs a product id with a total. None of these classes computes anything;
 * callers set every value.
 */
using System.Collections.Generic;

namespace MelveVo.Plugin.Misc.ProductBundles.Domain;

public class BundleCalculation
{
    public BundleCalculation()
    {
        // Components starts as an empty list, so it is not null unless a caller assigns null.
        Components = new List<BundleComponentInfo>();
    }

    public bool HasStockLimit { get; set; }

    public int Stock { get; set; }

    public int LimitingComponentId { get; set; }

    public bool PriceIsValid { get; set; }

    public decimal ComponentsSum { get; set; }

    public decimal Price { get; set; }

    public decimal OldPrice { get; set; }

    public IList<BundleComponentInfo> Components { get; set; }
}

public class BundleComponentInfo
{
    public int ItemId { get; set; }

    public int ProductId { get; set; }

    public string Name { get; set; }

    public string Sku { get; set; }

    public int Quantity { get; set; }

    public int DisplayOrder { get; set; }

    public int Available { get; set; }

    /// <summary>
    /// This is the only nullable int in the class, so a component can have no value here, while
    /// every other int defaults to 0.
    /// </summary>
    public int? EnoughFor { get; set; }

    public decimal Price { get; set; }

    public bool Deleted { get; set; }

    public bool Unpublished { get; set; }

    public bool NoLimit { get; set; }

    public bool ByAttributes { get; set; }

    public bool MultipleWarehouses { get; set; }
}

public class ComponentSnapshot
{
    public int Id { get; set; }

    public string Name { get; set; }

    public string Sku { get; set; }

    public bool Deleted { get; set; }

    public bool Published { get; set; }

    public int ManageInventoryMethodId { get; set; }

    public bool UseMultipleWarehouses { get; set; }

    public int StockQuantity { get; set; }

    public decimal Price { get; set; }

    public decimal OldPrice { get; set; }

    public int TotalStock { get; set; }
}

public class WarehouseStockTotal
{
    public int ProductId { get; set; }

    public int Total { get; set; }
}
