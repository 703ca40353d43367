/*
 * Builds two display strings from per-currency customer balances: a comma-joined short summary and
 * a newline-joined detail. Each balance is classed by its sign as debt, credit or settled, and
 * amounts go through OrderFormat.Money with the same Loc. Each detail line reuses the short text,
 * so both strings use the same wording.
 */
using RalraRa.App.Localization;
using RalraRa.Core.Payments;
using RalraRa.Core.Pricing;

namespace RalraRa.App.ViewModels.Orders;

public sealed record CustomerBalanceText(string Short, string Detail)
{
    public static CustomerBalanceText Of(Loc loc, IReadOnlyList<CustomerBalance> balances)
    {
        ArgumentNullException.ThrowIfNull(loc);
        ArgumentNullException.ThrowIfNull(balances);

        // An empty list gives empty Short and Detail strings, because string.Join of no items
        // returns an empty string.
        string shortText = string.Join(", ", balances.Select(c => Short(c)));
        string detail = string.Join(Environment.NewLine, balances.Select(c => Detail(c)));
        return new CustomerBalanceText(shortText, detail);

        string Money(decimal amount, Currency currency) => OrderFormat.Money(loc, amount, currency);

        string Short(CustomerBalance c)
        {
            // A negative balance (paid less than due) is debt; it is negated so the text shows a
            // positive amount, e.g. -150 shows as 150.
            if (c.Balance < 0)
            {
                return loc.Format("Customer_Debt", Money(-c.Balance, c.Currency));
            }
            if (c.Balance > 0)
            {
                return loc.Format("Customer_Credit", Money(c.Balance, c.Currency));
            }
            // A zero balance passes the currency itself to the format rather than a money amount.
            return loc.Format("Customer_Settled", c.Currency);
        }

        string Detail(CustomerBalance c) =>
            loc.Format("Customer_BalanceDetail", Money(c.Due, c.Currency), Money(c.Paid, c.Currency), Short(c));
    }
}
