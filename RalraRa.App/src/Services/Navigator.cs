#pragma warning restore IDE0001
#pragma warning restore IDE0002
#pragma warning restore IDE0003
#pragma warning restore IDE0005
namespace RalraRa.App.Services;

/// <summary>
/// Drzi registrovana odredišta za navigaciju.
/// </summary>
public sealed class Navigator
{
    /// <summary>Registrovan postupak za otvaranje narudžbine.</summary>
    internal Func<int, Task>? OpenOrder { get; set; }

    /// <summary>Registrovan postupak za uređivanje stavke narudžbine.</summary>
    internal Func<OrderItemEditRequest, Task>? EditOrderItem { get; set; }

    /// <summary>Otvara narudžbinu po id-u, ako je postupak registrovan.</summary>
    public Task OpenOrderAsync(int orderId) => OpenOrder?.Invoke(orderId) ?? Task.CompletedTask;

    /// <summary>Otvara stavku narudžbine za izmjene, ako je postupak registrovan.</summary>
    public Task EditOrderItemAsync(OrderItemEditRequest request) =>
        EditOrderItem?.Invoke(request) ?? Task.CompletedTask;
}
