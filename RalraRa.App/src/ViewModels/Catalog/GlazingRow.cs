/*
 * Turns one glazing rule into a display row: it copies the thickness bounds and the bead and
 * gasket ids, and resolves each id to a code from the supplied profile and gasket collections. The
 * range text is formatted through the localized range template. ToRule builds a rule for a given
 * system from the copied values. When an id matches no item, its text is empty.
 */
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using RalraRa.App.Localization;
using RalraRa.Core.Catalog;
using RalraRa.Core.Common;
using RalraRa.Data.Services;

namespace RalraRa.App.ViewModels.Catalog;


/// <summary>Строка таблицы остекления: диапазон толщин с кодами штапика
/// и уплотнителей. Текст диапазона — <see cref="GlazingTableService.RangeText"/>.</summary>
public sealed class GlazingRow(
    Loc loc,
    GlazingRule rule,
    IReadOnlyCollection<Profile> profiles,
    IReadOnlyCollection<Hardware> gaskets)
{
    public decimal FromMm { get; } = rule.FromMm;

    public decimal ToMm { get; } = rule.ToMm;

    public int? BeadProfileId { get; } = rule.BeadProfileId;

    public int? InnerGasketId { get; } = rule.InnerGasketId;

    public int? OuterGasketId { get; } = rule.OuterGasketId;

    public string RangeText { get; } = loc.Format(Keys.GlazingRangeFormat, GlazingTableService.RangeText(rule));

    /// <summary>
    /// The bead code is looked up among profiles, not gaskets; when no profile matches, the text is
    /// empty.
    /// </summary>
    public string BeadText { get; } =
        profiles.FirstOrDefault(p => p.Id == rule.BeadProfileId)?.Code ?? string.Empty;

    public string InnerText { get; } = Resolve(gaskets, rule.InnerGasketId);

    public string OuterText { get; } = Resolve(gaskets, rule.OuterGasketId);

    /// <summary>
    /// Only the system id and the copied fields are set, so Id keeps its default.
    /// </summary>
    public GlazingRule ToRule(int systemId) => new()
    {
        ProfileSystemId = systemId,
        FromMm = FromMm,
        ToMm = ToMm,
        BeadProfileId = BeadProfileId,
        InnerGasketId = InnerGasketId,
        OuterGasketId = OuterGasketId,
    };

    /// <summary>
    /// Returns the first item's code whose id equals the given id, or an empty string when none
    /// matches.
    /// </summary>
    internal static string Resolve(IEnumerable<Hardware> items, int? id) =>
        items.FirstOrDefault(h => h.Id == id)?.Code ?? string.Empty;
}
