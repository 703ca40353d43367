// Stands in for the netDxf package (not served here): Vector2, AciColor and DrawingUnits, only the
// members RalraRa.Drawing's ConstructionDxfExporter calls.
namespace netDxf
{
    /// <summary>A point or direction in the drawing plane.</summary>
    public readonly struct Vector2(double x, double y)
    {
        public double X { get; } = x;
        public double Y { get; } = y;

        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.X + b.X, a.Y + b.Y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.X - b.X, a.Y - b.Y);
        public static Vector2 operator *(double s, Vector2 v) => new(s * v.X, s * v.Y);
        internal static double Dot(Vector2 a, Vector2 b) => a.X * b.X + a.Y * b.Y;
        internal double Length => Math.Sqrt(X * X + Y * Y);
        internal Vector2 Normalized(Vector2 fallback) => Length < 1e-12 ? fallback : (1 / Length) * this;
        internal Vector2 Perpendicular => new(-Y, X);
    }

    /// <summary>An AutoCAD Color Index colour (1..255, 0 by block, 256 by layer).</summary>
    public sealed class AciColor(short index)
    {
        public short Index { get; } = index;

        public static AciColor ByBlock => new(0);
        public static AciColor ByLayer => new(256);
        public static AciColor Red => new(1);
        public static AciColor Green => new(3);
        public static AciColor Cyan => new(4);
        public static AciColor Blue => new(5);
        public static AciColor Magenta => new(6);
        /// <summary>White on a dark background, black on a light one.</summary>
        public static AciColor Default => new(7);
    }
}

namespace netDxf.Units
{
    /// <summary>Values of the $INSUNITS header variable.</summary>
    public enum DrawingUnits
    {
        Unitless = 0,
        Inches = 1,
        Feet = 2,
        Millimeters = 4,
        Centimeters = 5,
        Meters = 6
    }
}
