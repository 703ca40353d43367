namespace RalraRa.App.UI;

/// <summary>Segoe MDL2 Assets glyphs of the sidebar pages.</summary>
public static class Icons
{
    public const string Customers = "\uE716";
    public const string Catalog = "\uE8F1";
    public const string Constructor = "\uE80A";
    public const string Cutting = "\uE8C6";
}
