// Stand-in of the host's event published once the admin menu is built, so plug-ins can add nodes.
using Nop.Web.Framework.Menu;

namespace Nop.Web.Framework.Events;

public class AdminMenuCreatedEvent
{
    public AdminMenuCreatedEvent(AdminMenuItem rootMenuItem)
    {
        RootMenuItem = rootMenuItem;
    }

    public AdminMenuItem RootMenuItem { get; }
}
