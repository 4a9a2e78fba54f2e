// Stand-in of the host's grid helpers: page a list by a search model and fill a grid model.
using Nop.Core;

namespace Nop.Web.Framework.Models.Extensions;

public static class PagedListExtensions
{
    /// <summary>The page of the list that the search model asks for.</summary>
    public static IPagedList<T> ToPagedList<T>(this IList<T> list, BaseSearchModel searchModel)
    {
        return new PagedList<T>(list, searchModel.Page - 1, searchModel.PageSize);
    }

    /// <summary>Fills the grid model with the rows the function gives and the totals of the paged list.</summary>
    public static async Task<TListModel> PrepareToGridAsync<TListModel, TModel, TObject>(this TListModel listModel,
        BaseSearchModel searchModel, IPagedList<TObject> objectList, Func<IAsyncEnumerable<TModel>> dataFillFunction)
        where TListModel : BasePagedListModel<TModel>
        where TModel : BaseNopModel
    {
        ArgumentNullException.ThrowIfNull(listModel);

        var data = new List<TModel>();
        await foreach (var item in dataFillFunction())
            data.Add(item);

        listModel.Data = data;
        listModel.Draw = searchModel?.Draw;
        listModel.RecordsTotal = objectList?.TotalCount ?? 0;
        listModel.RecordsFiltered = objectList?.TotalCount ?? 0;

        return listModel;
    }
}
