namespace RalraRa.Core.Constructions;

/// <summary>
/// What fills a rectangular field.
/// </summary>
public enum FieldFill
{
    /// <summary>
    /// The first member, so an unset fill reads as Fixed. Members from DoorLeaf on follow TiltTurn.
    /// </summary>
    Fixed,
    Turn,
    Tilt,
    TopHung,
    TiltTurn,
    /// <summary>A door's opening leaf.</summary>
    DoorLeaf,
    /// <summary>A sliding leaf.</summary>
    Sliding,
    /// <summary>A lift-sliding leaf.</summary>
    LiftSliding,
}
