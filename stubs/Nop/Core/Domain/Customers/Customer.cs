// Stand-in of the host's customer entity (the stand-in has one customer: the admin).
namespace Nop.Core.Domain.Customers;

public partial class Customer : BaseEntity
{
    public string Username { get; set; }

    public string Email { get; set; }

    public bool Active { get; set; }

    public DateTime CreatedOnUtc { get; set; }
}
