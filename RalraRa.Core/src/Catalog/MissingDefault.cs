namespace RalraRa.Core.Catalog;

/// <summary>A profile role lacking a default, with the profile used in its place.</summary>
public sealed record MissingDefault(ProfileRole Role, Profile Used);
