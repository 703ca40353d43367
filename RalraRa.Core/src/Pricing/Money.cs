namespace RalraRa.Core.Pricing;

/// <summary>An amount with its currency; arithmetic keeps the currency attached.</summary>
public readonly record struct Money(decimal Amount, Currency Currency)
{
    /// <summary>A zero amount in the chosen currency.</summary>
    public static Money Zero(Currency currency) => new(0m, currency);

    /// <summary>The amount scaled by a factor (e.g. quantity, meters, price percentage).</summary>
    public Money Multiply(decimal factor) => this with { Amount = Amount * factor };

    /// <summary>Human-readable amount, e.g. "1234.5 GEL".</summary>
    public override string ToString() => $"{Amount} {Currency}";
}
