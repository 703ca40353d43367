using CommunityToolkit.Mvvm.ComponentModel;
using RalraRa.Core.Snapshots;
using RalraRa.Data.Services;

namespace RalraRa.App.ViewModels.Cutting;

/// <summary>
/// One order a cutting module can be run for, as shown in its order
/// list. Carries the order's snapshot state so the outdated / snapshot
/// marker lights without another lookup.
/// </summary>
public sealed partial class CuttingOrderOption(CuttingOrderRow row, string dateText, string statusText)
    : ObservableObject
{
    [ObservableProperty]
    public partial bool IsSelected { get; set; }

    public CuttingOrderRow Row { get; } = row;

    public string DateText { get; } = dateText;

    public string StatusText { get; } = statusText;

    /// <summary>
    /// A change here re-raises both marker properties, so the list updates without a fresh lookup.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsSnapshotMissing), nameof(IsOutdated))]
    public partial SnapshotState? Snapshot { get; set; }

    /// <summary>
    /// A null snapshot state sets neither marker.
    /// </summary>
    public bool IsSnapshotMissing => Snapshot == SnapshotState.Missing;

    public bool IsOutdated => Snapshot == SnapshotState.Outdated;
}
