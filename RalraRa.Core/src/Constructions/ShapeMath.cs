namespace RalraRa.Core.Constructions;

/// <summary>
/// Numeric rounding and the core's small 2D geometry primitives — millimetre/degree rounding, decimal
/// square root, coordinate rounding, and the angle between two vectors. Primitives only, no
/// construction logic.
/// </summary>
public static class ShapeMath
{
    /// <summary>Decimal length precision (mm).</summary>
    public const int LengthDecimals = 1;

    /// <summary>Decimal angle precision (deg).</summary>
    public const int AngleDecimals = 1;

    /// <summary>
    /// The number of decimals coordinates are rounded to by <see cref="Coordinate"/>.
    /// </summary>
    internal const int CoordinateDecimals = 10;

    /// <summary>
    /// Decimal square root via 4 Newton steps from a Math.Sqrt seed.
    /// </summary>
    public static decimal Sqrt(decimal value)
    {
        // Zero returns early, which avoids dividing by a zero seed in the Newton step.
        if (value < 0) throw new ArgumentOutOfRangeException(nameof(value));
        if (value == 0) return 0;
        // The double seed is already close, so the four decimal Newton steps refine it towards
        // decimal precision. Values beyond the double range would throw on the cast.
        var seed = (decimal)Math.Sqrt((double)value);
        // Each step averages seed and value/seed. For 2, a seed of 1.5 gives 1.41666…, then
        // 1.414215…
        for (var i = 0; i < 4; i++) seed = (seed + value / seed) / 2;
        return seed;
    }

    /// <summary>Rounds a length in mm to <see cref="LengthDecimals"/>.</summary>
    public static decimal RoundLength(decimal mm) => Math.Round(mm, LengthDecimals, MidpointRounding.AwayFromZero);

    /// <summary>Rounds an angle in deg to <see cref="AngleDecimals"/>.</summary>
    public static decimal RoundAngle(decimal degrees) => Math.Round(degrees, AngleDecimals, MidpointRounding.AwayFromZero);

    /// <summary>Coordinate cleanup: rounds to <see cref="CoordinateDecimals"/>.</summary>
    internal static decimal Coordinate(decimal value)
        => Math.Round(value, CoordinateDecimals, MidpointRounding.AwayFromZero);

    /// <summary>The angle between the lines along vectors (ax,ay) and (bx,by) in degrees (0..90).</summary>
    public static decimal AngleBetweenDeg(decimal ax, decimal ay, decimal bx, decimal by)
    {
        // Taking absolute values of both cross and dot folds the result into 0..90, so a vector
        // and its reverse give the same angle. For (1,1) against (1,0) the result is 45.
        var cross = Math.Abs((double)(ax * by - ay * bx));
        var dot = Math.Abs((double)(ax * bx + ay * by));
        // A zero-length vector gives Atan2(0,0) = 0, so the result is 0°.
        return (decimal)(Math.Atan2(cross, dot) * 180 / Math.PI);
    }
}
