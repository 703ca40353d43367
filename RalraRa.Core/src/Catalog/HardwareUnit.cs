namespace RalraRa.Core.Catalog;

/// <summary>How a hardware row is bought.</summary>
public enum HardwareUnit
{
    /// <summary>Priced per piece.</summary>
    Piece,
    /// <summary>Priced as one whole set.</summary>
    Set,
    /// <summary>Priced per metre.</summary>
    Metre,
}
