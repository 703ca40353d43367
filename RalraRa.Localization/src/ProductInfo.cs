namespace RalraRa.Localization;

/// <summary>
/// Product-wide branding constants.
/// </summary>
public static class ProductInfo
{
    /// <summary>
    /// Const values are inlined into callers, so changing this requires rebuilding them.
    /// </summary>
    public const string Name = "Garravio";
    public const string NameKa = "კარკასი";   // ქართული
}
