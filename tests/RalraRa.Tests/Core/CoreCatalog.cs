/*
 * Builds the shared test catalog: system S70 with five PVC profiles, their overlap and deduction
 * rules, glass G4 and colour W. Window makes constructions from a template using exactly those
 * codes, so analysis, BOM and pricing tests can resolve every code.
 */
using RalraRa.Core.Catalog;
using RalraRa.Core.Constructions;
using RalraRa.Core.Pricing;

namespace RalraRa.Tests.Core;

/// <summary>A small PVC catalog: one system with frame, sash, mullion, bead; one glass, one colour.</summary>
internal static class CoreCatalog
{
    /// <summary>
    /// The optional change hook lets a test alter or extend the system before the catalog is made,
    /// for example a raised sash minimum, a wider frame or curtain-wall profiles.
    /// </summary>
    public static ConstructionCatalog Build(Action<ProfileSystem>? change = null)
    {
        var system = new ProfileSystem { Id = 1, Code = "S70", Name = "S70", Material = Material.Pvc };
        var id = 0;
        // Every profile is a default at 1.2 kg/m and 70 mm depth, priced per metre in GEL. Ids
        // count up in call order: F1 is 1, SA1 2, M1 3, T1 4 and B1 5.
        Profile Add(string code, ProfileRole role, decimal face, decimal price)
        {
            var p = new Profile
            {
                Id = ++id, ProfileSystemId = 1, ProfileSystem = system, Code = code, Name = code, Role = role,
                FaceWidthMm = face, DepthMm = 70m, WeightKgPerM = 1.2m, IsDefault = true,
                Price = new Money(price, Currency.GEL), PriceUnit = PriceUnit.PerMetre,
            };
            system.Profiles.Add(p);
            return p;
        }
        var frame = Add("F1", ProfileRole.Frame, 60m, 10m);
        var sash = Add("SA1", ProfileRole.Sash, 80m, 12m);
        var mullion = Add("M1", ProfileRole.Mullion, 80m, 11m);
        Add("T1", ProfileRole.Transom, 80m, 11m);
        var bead = Add("B1", ProfileRole.Bead, 20m, 2m);
        // Rule ids follow the count of rules already added. Glass deductions pass no target, so
        // TargetProfileId stays null.
        void Rule(ProfileRuleKind kind, Profile a, Profile? b, decimal value) => system.Rules.Add(new ProfileRule
        {
            Id = system.Rules.Count + 1, ProfileSystemId = 1, Kind = kind,
            FrameProfileId = a.Id, TargetProfileId = b?.Id, ValueMm = value,
        });
        Rule(ProfileRuleKind.SashOverlap, frame, sash, 8m);
        Rule(ProfileRuleKind.SashOverlap, mullion, sash, 8m);
        Rule(ProfileRuleKind.MullionDeduction, frame, mullion, 5m);
        Rule(ProfileRuleKind.GlassDeduction, frame, null, 10m);
        Rule(ProfileRuleKind.GlassDeduction, sash, null, 10m);
        Rule(ProfileRuleKind.GlassDeduction, mullion, null, 10m);
        // Runs after all profiles and rules exist, so the hook can find and change them by code.
        change?.Invoke(system);
        var glass = new Glass { Id = 1, Code = "G4", Name = "4-16-4", ThicknessMm = 24m, PricePerM2 = new Money(50m, Currency.GEL) };
        var white = new Color { Id = 1, Code = "W", Name = "White" };
        return new ConstructionCatalog([system], [glass], [white], [], []);
    }

    /// <summary>
    /// The codes S70, W and G4 match the catalog Build makes.
    /// </summary>
    public static Construction Window(ConstructionTemplate template = ConstructionTemplate.SingleSashWindow)
        => ConstructionTemplates.Create(template, "S70", "W", "G4");
}
