namespace RalraRa.Core.Catalog;

/// <summary>
/// What a hardware row is.
/// </summary>
public enum HardwareKind
{
    /// <summary>Lock set for a turn-and-tilt sash.</summary>
    TiltTurnSet,
    /// <summary>Lock set for a turn sash.</summary>
    TurnSet,
    /// <summary>Lock set for a tilt sash.</summary>
    TiltSet,
    /// <summary>A handle.</summary>
    Handle,
    /// <summary>A single hinge.</summary>
    Hinge,
    /// <summary>A lock.</summary>
    Lock,
    /// <summary>Not a mechanism.</summary>
    Other,
    /// <summary>A stulp set.</summary>
    StulpSet,
    /// <summary>A top-hung leaf's set.</summary>
    TopHungSet,
    /// <summary>A top-hung inward leaf's set.</summary>
    TopHungInwardSet,
    /// <summary>A sliding leaf's set.</summary>
    SlidingSet,
    /// <summary>A sliding leaf's keyed set.</summary>
    SlidingKeyedSet,
    /// <summary>A lift-sliding leaf's set.</summary>
    LiftSlidingSet,
    /// <summary>A lift-sliding leaf's keyed set.</summary>
    LiftSlidingKeyedSet,
    /// <summary>A gasket.</summary>
    Gasket,
    /// <summary>A shaped leaf's turn set.</summary>
    TurnShapedSet,
    /// <summary>A shaped leaf's tilt set.</summary>
    TiltShapedSet,
}
