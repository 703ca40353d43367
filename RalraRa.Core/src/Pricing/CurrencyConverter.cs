namespace RalraRa.Core.Pricing;

/// <summary>
/// Converts amounts between currencies through GEL, using the rates the
/// operator enters by hand. Pure, like every other piece of money logic here:
/// the caller hands the rates in, and this class does arithmetic and nothing
/// else.
/// </summary>
/// <remarks>
/// Every rate is <i>how much one unit of that currency is worth in GEL</i>, so
/// USD→EUR is <c>usd × usdRate ÷ eurRate</c>. The GEL rate is 1 by
/// construction.
/// </remarks>
public sealed class CurrencyConverter
{
    /// <summary>
    /// Always holds GEL at 1 and only positive rates, enforced in the constructor.
    /// </summary>
    private readonly Dictionary<Currency, decimal> _ratesToGel;

    /// <param name="ratesToGel">Units of GEL per one unit of each listed currency.</param>
    public CurrencyConverter(IReadOnlyDictionary<Currency, decimal> ratesToGel)
    {
        ArgumentNullException.ThrowIfNull(ratesToGel);

        // GEL is set after copying, so a GEL rate given by the caller is overwritten with 1.
        _ratesToGel = new Dictionary<Currency, decimal>(ratesToGel)
        {
            [Currency.GEL] = 1.0m,
        };

        foreach (var (currency, rate) in _ratesToGel)
        {
            // Zero would divide by zero in Convert and a negative rate would flip signs, so both
            // are rejected up front.
            if (rate <= 0m)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(ratesToGel), rate, $"Rate for {currency} must be positive.");
            }
        }
    }

    /// <summary>True when a rate was entered for <paramref name="currency"/>.</summary>
    public bool HasRate(Currency currency) => _ratesToGel.ContainsKey(currency);

    /// <summary>
    /// Converts <paramref name="money"/> into <paramref name="target"/>.
    /// Converting to the amount's own currency returns it untouched — no rate
    /// is needed.
    /// </summary>
    /// <exception cref="InvalidOperationException">
    /// The two currencies differ and at least one of them has no rate.
    /// </exception>
    public Money Convert(Money money, Currency target)
    {
        // Same-currency conversion returns early, so it works even when that currency has no rate.
        if (money.Currency == target)
        {
            return money;
        }

        // Multiplies before dividing to go through GEL; e.g. 100 USD at 2.7 to EUR at 3.0 gives
        // 100 × 2.7 ÷ 3.0 = 90 EUR. The result is not rounded.
        return new Money(money.Amount * RateOf(money.Currency) / RateOf(target), target);
    }

    private decimal RateOf(Currency currency) =>
        _ratesToGel.TryGetValue(currency, out var rate)
            ? rate
            : throw new InvalidOperationException($"No exchange rate entered for {currency}.");
}
