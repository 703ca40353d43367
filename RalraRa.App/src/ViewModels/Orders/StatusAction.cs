using RalraRa.Core.Orders;

namespace RalraRa.App.ViewModels.Orders;

/// <summary>
/// A status action shown in the order detail: a target <see cref="OrderStatus"/>
/// with its localized button text.
/// </summary>
public sealed record StatusAction(OrderStatus Target, string Text);
