// Stand-in of the host's security services: sign-in is not rebuilt, so the current user is an admin
// with every permission, and there are no ACL or store restrictions.
using Nop.Core;

namespace Nop.Services.Security;

public partial interface IPermissionService
{
    Task<bool> AuthorizeAsync(string permissionSystemName);
}

public partial class PermissionService : IPermissionService
{
    public virtual Task<bool> AuthorizeAsync(string permissionSystemName)
    {
        return Task.FromResult(true);
    }
}

public partial interface IAclService
{
    Task<bool> AuthorizeAsync<TEntity>(TEntity entity) where TEntity : BaseEntity;
}

public partial class AclService : IAclService
{
    public virtual Task<bool> AuthorizeAsync<TEntity>(TEntity entity) where TEntity : BaseEntity
    {
        return Task.FromResult(true);
    }
}
