// Stand-in of the host's order service: orders and order items on the stand-in database.
using Nop.Core.Domain.Orders;
using Nop.Data;

namespace Nop.Services.Orders;

public partial interface IOrderService
{
    Task<Order> GetOrderByIdAsync(int orderId);

    Task InsertOrderAsync(Order order);

    /// <summary>
    /// Unlike the host's method, this one takes no filters on returnability, shipping or vendor, so
    /// it returns every item of the order.
    /// </summary>
    Task<IList<OrderItem>> GetOrderItemsAsync(int orderId);

    Task InsertOrderItemAsync(OrderItem orderItem);

    Task UpdateOrderItemAsync(OrderItem orderItem);
}

public partial class OrderService : IOrderService
{
    private readonly IRepository<Order> _orderRepository;
    private readonly IRepository<OrderItem> _orderItemRepository;

    public OrderService(IRepository<Order> orderRepository,
        IRepository<OrderItem> orderItemRepository)
    {
        _orderRepository = orderRepository;
        _orderItemRepository = orderItemRepository;
    }

    public virtual async Task<Order> GetOrderByIdAsync(int orderId)
    {
        return await _orderRepository.GetByIdAsync(orderId);
    }

    public virtual async Task InsertOrderAsync(Order order)
    {
        await _orderRepository.InsertAsync(order);
    }

    public virtual async Task<IList<OrderItem>> GetOrderItemsAsync(int orderId)
    {
        return await _orderItemRepository.GetAllAsync(query => query
            .Where(orderItem => orderItem.OrderId == orderId)
            .OrderBy(orderItem => orderItem.Id));
    }

    public virtual async Task InsertOrderItemAsync(OrderItem orderItem)
    {
        await _orderItemRepository.InsertAsync(orderItem);
    }

    public virtual async Task UpdateOrderItemAsync(OrderItem orderItem)
    {
        await _orderItemRepository.UpdateAsync(orderItem);
    }
}
