/*
 * Shows the user the reinforcement changes that touch orders and asks whether to leave those
 * orders or recalculate them. It returns an empty list when nothing needs asking or the user
 * leaves the orders, the ids of the orders to recalculate once confirmed, and null otherwise.
 */
using RalraRa.App.Localization;
using RalraRa.App.Views;
using RalraRa.Core.Orders;
using RalraRa.Data.Services;

namespace RalraRa.App.Services;

/// <summary>Armatūros pakeitimų patvirtinimo dialogų seka.</summary>
internal static class ReinforcementChangeConfirmation
{
    public static IReadOnlyList<int>? Run(
        Loc loc, IDialogService dialogs,
        IReadOnlyCollection<ReinforcementChange> changes)
    {
        var changed = changes.Where(c => c.Orders.Count > 0).ToList();
        if (changed.Count == 0) return [];

        var none = loc[Keys.NoReinforcement];
        var list = string.Join("\n", changed.Select(c =>
            $"  • {c.SystemCode} {c.ProfileCode}: " +
            $"{c.OldCode ?? none} → {c.NewCode ?? none} " +
            $"({ProfileChangeMessages.FormatOrderUses(loc, c.Orders)})"));

        // Only uses whose status is editable are offered, and Distinct keeps one entry for an
        // order listed under several changes. With none left, the recalculate option is passed as
        // null.
        var uses = changed.SelectMany(c => c.Orders)
            .Where(u => OrderStatusRules.IsEditable(u.Status)).Distinct().ToList();
        var choice = dialogs.Choose(
            loc.Format(Keys.ReinforcementChangeQuestion, list),
            loc[Keys.ReinforcementLeave],
            uses.Count > 0 ? loc[Keys.ReinforcementRecalculate] : null);

        switch (choice)
        {
            case DialogChoice.First:  return [];
            case DialogChoice.Second
                when dialogs.Confirm(loc.Format(
                    Keys.ReinforcementRecalculateConfirm,
                    ProfileChangeMessages.FormatOrderUses(loc, uses))):
                return uses.Select(u => u.OrderId).ToList();
            // This is also reached when the user picks recalculate but then declines the
            // confirmation, so null means cancelled, which differs from the empty list returned
            // for leaving the orders.
            default:                  return null; // atšaukta
        }
    }
}
