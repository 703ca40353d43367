using RalraRa.Core.Pricing;

namespace RalraRa.Data.Services;

/// <summary>Поръчката не може да се редактира.</summary>
public sealed class OrderLockedException(string number) : InvalidOperationException($"Order {number} is not editable.");
