namespace RalraRa.Core.Defaults;

/// <summary>Default window-making conventions, in millimetres.</summary>
public static class DomainDefaults
{
    /// <summary>Default number of hinges on a door.</summary>
    public const int DoorHingeCount = 3;

    /// <summary>Saw kerf, mm per cut.</summary>
    public const decimal SawKerfMm = 4m;

    /// <summary>Most profiles are stocked in 6 m bars.</summary>
    public const decimal StockBarLengthMm = 6000m;

    /// <summary>Some profiles come in 6.5 m bars.</summary>
    public const decimal LongStockBarLengthMm = 6500m;

    /// <summary>Trimmed off each end of a stock bar before cutting, mm per end.</summary>
    public const decimal BarEndTrimMm = 10m;

    /// <summary>Offcuts shorter than this go to scrap rather than being kept.</summary>
    public const decimal MinReusableOffcutMm = 500m;

    /// <summary>Weld allowance for plastic profile, mm per end.</summary>
    public const decimal PvcWeldAllowancePerEndMm = 3m;

    /// <summary>Aluminium profile is not welded; no allowance is taken.</summary>
    public const decimal AluminiumWeldAllowancePerEndMm = 0m;

    /// <summary>The mitre angle of the four corner cuts, in degrees.</summary>
    public const decimal CornerCutAngleDeg = 45m;

    /// <summary>The cut angle of the mullion and transom ends, in degrees.</summary>
    public const decimal MullionCutAngleDeg = 90m;

    /// <summary>Smallest field, millimetres in either direction.</summary>
    public const decimal MinFieldSizeMm = 150m;

    /// <summary>Smallest opening sash width, mm.</summary>
    public const decimal MinSashWidthMm = 350m;

    /// <summary>Smallest opening sash height, mm.</summary>
    public const decimal MinSashHeightMm = 400m;

    /// <summary>Largest opening sash width, mm.</summary>
    public const decimal MaxSashWidthMm = 1600m;

    /// <summary>Largest opening sash height, mm.</summary>
    public const decimal MaxSashHeightMm = 2500m;

    /// <summary>Largest door leaf width, mm.</summary>
    public const decimal MaxDoorLeafWidthMm = 1200m;

    /// <summary>Largest door leaf height, mm.</summary>
    public const decimal MaxDoorLeafHeightMm = 2600m;

    /// <summary>Largest sliding sash width, mm.</summary>
    public const decimal MaxSlidingSashWidthMm = 3000m;

    /// <summary>Largest sliding sash height, mm.</summary>
    public const decimal MaxSlidingSashHeightMm = 3000m;

    /// <summary>Shortest side of a shaped sash, mm.</summary>
    public const decimal MinShapedSashSideMm = 400m;

    /// <summary>Largest slope of a shaped sash's edge, in degrees.</summary>
    public const decimal MaxShapedSashSlopeDeg = 45m;

    /// <summary>The gap between the inside faces of two stulp sashes, mm.</summary>
    public const decimal StulpSashGapMm = 12m;

    /// <summary>Deduction at a stulp joint, mm.</summary>
    public const decimal StulpDeductionMm = 0m;

    /// <summary>Default handle height on a sash, per cent of its height.</summary>
    public const decimal SashHandleHeightPercent = 50m;

    /// <summary>Default handle height on a door, mm.</summary>
    public const decimal DoorHandleHeightMm = 1050m;
}
