using RalraRa.Core.Catalog;

namespace RalraRa.Core.Constructions;

/// <summary>Накладка: профиль и длина.</summary>
public sealed record CurtainCover(Profile Profile, decimal LengthMm);
