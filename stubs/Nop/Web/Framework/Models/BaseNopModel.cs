// Stand-in of the host's base models: a plain model, a model of one entity, and the grid models.
namespace Nop.Web.Framework.Models;

public record BaseNopModel
{
}

public record BaseNopEntityModel : BaseNopModel
{
    public int Id { get; set; }
}

/// <summary>The fields a grid posts: Draw, Start and Length, or Page (1-based) and PageSize.</summary>
public record BaseSearchModel : BaseNopModel
{
    private int _page;
    private int _pageSize;

    public string Draw { get; set; }

    public int Start { get; set; }

    public int Length { get; set; }

    /// <summary>The 1-based page: the posted Page, else the one Start and Length point at.</summary>
    public int Page
    {
        get => _page > 0 ? _page : (Length > 0 ? Start / Length + 1 : 1);
        set => _page = value;
    }

    /// <summary>The page size: the posted PageSize, else Length, else 15.</summary>
    public int PageSize
    {
        get => _pageSize > 0 ? _pageSize : (Length > 0 ? Length : 15);
        set => _pageSize = value;
    }

    public void SetGridPageSize(int pageSize = 15)
    {
        Page = 1;
        PageSize = pageSize;
        Length = pageSize;
    }
}

/// <summary>One page of grid rows with the totals the grid shows.</summary>
public record BasePagedListModel<T> : BaseNopModel where T : BaseNopModel
{
    public IEnumerable<T> Data { get; set; }

    public string Draw { get; set; }

    public int RecordsFiltered { get; set; }

    public int RecordsTotal { get; set; }
}
