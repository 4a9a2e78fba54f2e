// Stand-in of the host's vendor service.
using Nop.Core.Domain.Vendors;
using Nop.Data;

namespace Nop.Services.Vendors;

public partial interface IVendorService
{
    /// <summary>
    /// Only lookup by ID is declared; the nopCommerce interface has many more members.
    /// </summary>
    Task<Vendor> GetVendorByIdAsync(int vendorId);
}

public partial class VendorService : IVendorService
{
    private readonly IRepository<Vendor> _vendorRepository;

    public VendorService(IRepository<Vendor> vendorRepository)
    {
        _vendorRepository = vendorRepository;
    }

    public virtual async Task<Vendor> GetVendorByIdAsync(int vendorId)
    {
        return await _vendorRepository.GetByIdAsync(vendorId);
    }
}
