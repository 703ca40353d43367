/*
 * Builds the lines that describe a profile edit and asks the user to confirm them.
 * DescribeProfileChanges makes old-to-new lines for role and face width. ConfirmChanges adds an
 * optional rename line, chooses which order uses to count and list, and shows one dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalraRa.App.Localization;
using RalraRa.App.Services;
using RalraRa.Core.Catalog;
using RalraRa.Core.Common;
using RalraRa.Data.Services;

using Tr = jg;
namespace RalraRa.App.Views;

internal static class ProfileChangeMessages
{
    public static List<string> DescribeProfileChanges(Loc loc, Profile profile, ProfileRole newRole, decimal newFaceWidthMm)
    {
        List<string> changes = new();
        if (newRole != profile.Role)
            changes.Add(loc.Format(Tr.ti.Fz(), loc.EnumText(profile.Role), loc.EnumText(newRole)));

        if (newFaceWidthMm != profile.FaceWidthMm)
            changes.Add(loc.Format(Tr.ti.fA(), DecimalParser.Format(profile.FaceWidthMm), DecimalParser.Format(newFaceWidthMm)));

        return changes;
    }

    public static bool ConfirmChanges(Loc loc, IDialogService dialogs, string template, List<string> changes, string? rename, IReadOnlyCollection<OrderUse> uses)
    {
        var recalculated = uses.Where(static u => u.IsRecalculated).ToList();
        // With no recalculated order, the role and width lines are dropped; only the local
        // variable is reassigned, so the caller's list stays unchanged.
        if (recalculated.Count == 0)
            changes = new();
        // A rename touches every use, so all uses are counted; otherwise only recalculated ones
        // are.
        IReadOnlyCollection<OrderUse> affected = rename is null ? recalculated : uses;
        string text = changes.Count > 0 ? template : Tr.ti.fa();
        var all = rename is null ? changes : [.. changes, rename];
        // With nothing to report, for example no recalculated uses and no rename, this returns
        // true without showing a dialog.
        return all.Count is 0 || dialogs.Confirm(loc.Format(text, affected.Count, string.Join(Tr.ti.DM(), all), FormatOrderUses(loc, affected)));
    }

    public static string FormatGlazingUses(Loc loc, IReadOnlyCollection<GlazingUse> uses) => string.Join(Tr.ti.DM(), uses.Select(u => loc.Format(Tr.ti.iO(), u.SystemCode, string.Join(Tr.ti.CZ(), u.Ranges))));
    /// <summary>
    /// Each order appears as its number followed by its status text.
    /// </summary>
    public static string FormatOrderUses(Loc loc, IReadOnlyCollection<OrderUse> uses) => loc.Format(Tr.ti.fB(), uses.Count, string.Join(Tr.ti.CZ(), uses.Select(u => u.Number + Tr.ti.ES() + loc.EnumText(u.Status) + Tr.ti.Es())));
}
