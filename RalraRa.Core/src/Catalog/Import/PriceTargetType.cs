namespace RalraRa.Core.Catalog.Import;

/// <summary>Which table a prices row targets.</summary>
public enum PriceTargetType
{
    /// <summary>A profile, whatever its role.</summary>
    Profile,
    /// <summary>A reinforcement element.</summary>
    Reinforcement,
    /// <summary>
    /// Glass and Hardware target their own tables. Profiles of every role share the Profile value.
    /// </summary>
    Glass,
    Hardware,
}
