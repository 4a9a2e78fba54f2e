// Stand-in of the host's admin menu node.
namespace Nop.Web.Framework.Menu;

public class AdminMenuItem
{
    public string SystemName { get; set; }

    public string Title { get; set; }

    public string Url { get; set; }

    public string IconClass { get; set; }

    public bool Visible { get; set; }

    public IList<string> PermissionNames { get; set; } = new List<string>();

    public IList<AdminMenuItem> ChildNodes { get; set; } = new List<AdminMenuItem>();

    /// <summary>
    /// Inserts the item after the node with the system name, searched in this node's tree;
    /// when there is no such node the item is added as the last child of this node.
    /// </summary>
    public void InsertAfter(string systemName, AdminMenuItem item)
    {
        if (!TryInsertAfter(this, systemName, item))
            ChildNodes.Add(item);
    }

    private static bool TryInsertAfter(AdminMenuItem parent, string systemName, AdminMenuItem item)
    {
        for (var i = 0; i < parent.ChildNodes.Count; i++)
        {
            if (string.Equals(parent.ChildNodes[i].SystemName, systemName, StringComparison.InvariantCultureIgnoreCase))
            {
                parent.ChildNodes.Insert(i + 1, item);
                return true;
            }
        }

        return parent.ChildNodes.Any(child => TryInsertAfter(child, systemName, item));
    }
}
