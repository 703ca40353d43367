using RalraRa.Core.Catalog;

namespace RalraRa.Core.Constructions;

/// <summary>A profile pinned in a construction part.</summary>
public sealed record PinnedProfile(ProfileRole Role, string Code) : PinnedItem(Code)
{
    public override PinnedProfile DeepCopy() => new(this);
}
