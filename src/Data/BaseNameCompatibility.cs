/*
 * Maps the two bundle entity types to fixed table names for nopCommerce name lookup and adds no
 * column name overrides.
 */
using System;
using System.Collections.Generic;
using MelveVo.Plugin.Misc.ProductBundles.Domain;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.ProductBundles.Data;

public class BaseNameCompatibility : INameCompatibility
{
    /// <summary>
    /// Expression-bodied, so every read builds a new dictionary.
    /// </summary>
    public Dictionary<Type, string> TableNames => new()
    {
        { typeof(ProductBundle), "ZENDATRA_ProductBundle" },
        { typeof(ProductBundleItem), "ZENDATRA_ProductBundleItem" }
    };

    public Dictionary<(Type, string), string> ColumnName => new()
    {
    };
}
