namespace RalraRa.Core.Bom;

/// <summary>Flags: sides of a member.</summary>
[Flags]
public enum MemberSides
{
    /// <summary>
    /// Values are single bits so sides combine, for example Left | Right = 12. None means no side.
    /// </summary>
    None = 0,
    Top = 1,
    Bottom = 2,
    Left = 4,
    Right = 8,
}
