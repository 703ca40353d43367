using RalraRa.Core.Orders;

using Strings = jg.ti;

#pragma warning restore IDE0001
#pragma warning restore IDE0002
#pragma warning restore IDE0003
#pragma warning restore IDE0005
namespace RalraRa.App.Services;

///<summary>Traži da se stavka narudžbine otvori u uređivaču.</summary>
public sealed record OrderItemEditRequest(int OrderId, string OrderNumber, OrderItem Item);
