namespace RalraRa.Core.Bom;

/// <summary>The construction element a BOM line belongs to.</summary>
public enum BomElement
{
    /// <summary>
    /// The first member is the default value of an unset BomElement.
    /// </summary>
    Frame,
    Threshold,
    Sash,
    DoorLeaf,
    Mullion,
    Transom,
    Bead,
    Glass,
    SashMullion,
    SashTransom,
    Stulp,
    CurtainMullion,
    CurtainTransom,
    MullionCap,
    TransomCap,
    MullionPressurePlate,
    TransomPressurePlate,
    VentFrame,
    InnerGasket,
    OuterGasket,
}
