/*
 * Builds a detached snapshot (FrozenCatalog) of the catalog entries that a set of constructions
 * uses, and turns such a snapshot back into a working ConstructionCatalog. Take gathers codes from
 * the constructions into case-insensitive, trimmed sets. It adds the defaults that unpinned roles,
 * missing hardware and unpinned reinforcements would resolve to, then copies the matching catalog
 * entries sorted by code. Restore rebuilds entities with fresh sequential ids and links profiles,
 * rules and hardware by code. Complete merges a kept snapshot with a fresh one, with kept entries
 * winning. The Rename methods rewrite codes through record `with` copies, so the input snapshot is
 * never mutated.
 */
using System;
using RalraRa.Core.Catalog;
using RalraRa.Core.Constructions;
using RalraRa.Core.Defaults;
using System.Linq;
using System.Collections.Generic;

namespace RalraRa.Core.Snapshots;

public static class FrozenCatalogBuilder
{
    /// <summary>
    /// Works in two passes: the loop only collects codes, and the return statement filters the
    /// catalog's own lists by those codes. A code that the catalog lacks is therefore dropped
    /// without error.
    /// </summary>
    public static FrozenCatalog Take(IReadOnlyCollection<Construction> constructions, ConstructionCatalog catalog)
    {
        ArgumentNullException.ThrowIfNull(constructions);
        ArgumentNullException.ThrowIfNull(catalog);
        // Every set ignores case, and Add trims and skips blank codes, so " g4 " and "G4" end up
        // as one entry.
        HashSet<string> reinforcements = Codes();
        HashSet<string> hardware = Codes();
        HashSet<string> glasses = Codes();
        HashSet<string> colors = Codes();
        // Profile codes are kept per resolved system. Only systems that some construction resolves
        // through FindSystem appear in the snapshot's Systems.
        Dictionary<ProfileSystem, HashSet<string>> profiles = new();

        foreach (Construction construction in constructions)
        {
            Add(colors, construction.ColorCode);
            // Ordinary and ghost compartments are neither glazed nor priced.
            foreach (FieldNode field in construction.Fields.Where(MaterialUsage.IsGlazed))
            {
                Add(glasses, field.GlassCode);
            }
            // A null code dictionary counts as empty rather than failing.
            foreach (string code in construction.ReinforcementCodes?.Values.AsEnumerable() ?? Array.Empty<string>())
            {
                Add(reinforcements, code);
            }
            foreach (string code in (construction.HardwareCodes?.Values.AsEnumerable() ?? Array.Empty<string>())
                .Concat(MaterialUsage.GasketCodes(construction)))
            {
                Add(hardware, code);
            }

            // An unknown system code skips only the profile, default-hardware and reinforcement
            // lookups. The colour, glass, reinforcement and hardware codes gathered above stay in
            // the snapshot.
            ProfileSystem? system = catalog.FindSystem(construction.SystemCode);
            if (system == null)
            {
                continue;
            }

            // The needed set holds the codes the construction names plus, further down, the
            // default replacements for its unpinned roles.
            HashSet<string> needed = Codes();
            needed.UnionWith(ProfileUsage.Codes(construction));
            // UNPINNED ONLY — a pinned profile keeps its order line. Transom
            // falls back to mullion, the runtime fallback.
            foreach (ProfileRole role in ProfilePinning.Unpinned(construction))
            {
                // For example, an unpinned Transom in a system with no default transom takes the
                // default mullion's code. Any other role with no default yields null, which Add
                // ignores.
                Profile? replacement = DefaultProfiles.Of(system, role)
                    ?? (role == ProfileRole.Transom ? DefaultProfiles.Of(system, ProfileRole.Mullion) : null);
                Add(needed, replacement?.Code);
            }
            // …and only those whose role it actually uses — never a
            // needless second line in a cart.
            foreach (HardwareKind kind in HardwareNeeds.Of(construction)
                .Where(k => construction.HardwareCodes?.ContainsKey(k) != true))
            {
                // This runs only for kinds the construction needs and has no explicit code for. A
                // null default adds nothing.
                Add(hardware, DefaultHardware.Of(catalog.Hardware, system.Id, kind)?.Code);
            }
            // A profile whose reinforcement is pinned in this construction is skipped. Every other
            // used profile contributes the reinforcement that ReinforcementPins.Of resolves for it
            // from the catalog.
            foreach (Profile profile in Used(system, needed)
                .Where(p => !ReinforcementPins.TryGet(construction, p.Code, out _)))
            {
                Add(reinforcements, ReinforcementPins.Of(profile, catalog)?.Code);
            }

            // The bag is created on first use, so a system reached by several constructions
            // gathers the union of their codes.
            if (!profiles.TryGetValue(system, out HashSet<string>? bag))
            {
                profiles[system] = bag = Codes();
            }
            bag.UnionWith(needed);
        }

        // Each list is sorted case-insensitively by code, so the output order does not depend on
        // the order of the constructions.
        return new FrozenCatalog
        {
            Systems = profiles.OrderBy(p => p.Key.Code, StringComparer.OrdinalIgnoreCase)
                .Select(p => Copy(p.Key, p.Value, reinforcements, catalog)).ToList(),
            Glasses = catalog.Glasses.Where(g => Contains(glasses, g.Code))
                .OrderBy(g => g.Code, StringComparer.OrdinalIgnoreCase).Select(Copy).ToList(),
            Colors = catalog.Colors.Where(c => Contains(colors, c.Code))
                .OrderBy(c => c.Code, StringComparer.OrdinalIgnoreCase).Select(Copy).ToList(),
            Hardware = catalog.Hardware.Where(h => Contains(hardware, h.Code))
                .OrderBy(h => h.Code, StringComparer.OrdinalIgnoreCase).Select(h => Copy(h, catalog)).ToList(),
            Reinforcements = catalog.Reinforcements.Where(r => Contains(reinforcements, r.Code))
                .OrderBy(r => r.Code, StringComparer.OrdinalIgnoreCase).Select(Copy).ToList()
        };
    }

    /// <summary>A usable catalog with ONLY the frozen entries — detached from the database.</summary>
    public static ConstructionCatalog Restore(FrozenCatalog frozen)
    {
        // Ids are assigned from 1 in snapshot order rather than kept from the database, so the
        // restored catalog only holds together through these new ids.
        ArgumentNullException.ThrowIfNull(frozen);
        // Reinforcements are built first because profiles below look them up by code to set both
        // ReinforcementId and the navigation property.
        List<Reinforcement> reinforcements = frozen.Reinforcements
            .Select((r, i) => new Reinforcement
            {
                Id = i + 1, Code = r.Code, Name = r.Name,
                ThicknessMm = r.ThicknessMm, EndDeductionMm = r.EndDeductionMm
            }).ToList();

        // The profile counter is shared across all systems, so profile ids are unique in the whole
        // restored catalog. System ids, in contrast, follow systems.Count.
        int nextProfileId = 0;
        List<ProfileSystem> systems = new();
        foreach (FrozenSystem s in frozen.Systems)
        {
            // Null sliding and shaped-sash limits fall back to DomainDefaults. This mirrors Copy,
            // which stores null when a value equals the default, so a restored snapshot takes
            // whatever DomainDefaults holds at restore time.
            ProfileSystem system = new()
            {
                Id = systems.Count + 1, Code = s.Code, Name = s.Name, Material = s.Material, Kind = s.Kind,
                WeldAllowancePerEndMm = s.WeldAllowancePerEndMm,
                MinFieldSizeMm = s.MinFieldSizeMm, MinSashWidthMm = s.MinSashWidthMm, MinSashHeightMm = s.MinSashHeightMm,
                MaxSashWidthMm = s.MaxSashWidthMm, MaxSashHeightMm = s.MaxSashHeightMm,
                MaxDoorLeafWidthMm = s.MaxDoorLeafWidthMm, MaxDoorLeafHeightMm = s.MaxDoorLeafHeightMm,
                MullionJoint = s.MullionJoint, ThresholdJoint = s.ThresholdJoint, BeadJoint = s.BeadJoint,
                GlassRounding = s.GlassRounding, ShapedGlassVerified = s.ShapedGlassVerified,
                DoorHingeCount = s.DoorHingeCount,
                SashHandleHeightPercent = s.SashHandleHeightPercent, DoorHandleHeightMm = s.DoorHandleHeightMm,
                MaxSlidingSashWidthMm = s.MaxSlidingSashWidthMm ?? DomainDefaults.MaxSlidingSashWidthMm,
                MaxSlidingSashHeightMm = s.MaxSlidingSashHeightMm ?? DomainDefaults.MaxSlidingSashHeightMm,
                MinShapedSashSideMm = s.MinShapedSashSideMm ?? DomainDefaults.MinShapedSashSideMm,
                MaxShapedSashSlopeDeg = s.MaxShapedSashSlopeDeg ?? DomainDefaults.MaxShapedSashSlopeDeg,
                ShapedSashLimitsVerified = s.ShapedSashLimitsVerified
            };
            // Profiles must be added before the rules because IdOf resolves rule codes against
            // system.Profiles. If no reinforcement matches the code, the profile gets no
            // reinforcement.
            foreach (FrozenProfile p in s.Profiles)
            {
                Reinforcement? reinforcement = reinforcements.FirstOrDefault(r =>
                    ConstructionCatalog.SameCode(r.Code, p.ReinforcementCode));
                system.Profiles.Add(new Profile
                {
                    Id = ++nextProfileId, ProfileSystemId = system.Id, ProfileSystem = system,
                    Code = p.Code, Name = p.Name, Role = p.Role,
                    FaceWidthMm = p.FaceWidthMm, DepthMm = p.DepthMm, TrackCount = p.TrackCount,
                    ReinforcementId = reinforcement?.Id, Reinforcement = reinforcement,
                    IsArchived = p.IsArchived, IsDefault = p.IsDefault
                });
            }
            // A rule naming a code that is not among this system's profiles makes IdOf throw
            // FrozenCatalogFormatException. A null code leaves that side of the rule empty.
            foreach (FrozenRule r in s.Rules)
            {
                system.Rules.Add(new ProfileRule
                {
                    Id = system.Rules.Count + 1, ProfileSystemId = system.Id, Kind = r.Kind,
                    FrameProfileId = IdOf(system, r.FrameCode), TargetProfileId = IdOf(system, r.TargetCode),
                    ValueMm = r.ValueMm, IsVerified = r.IsVerified
                });
            }
            // The system is added only after it is fully built, so the next system's Id (Count +
            // 1) stays sequential.
            systems.Add(system);
        }

        // Hardware with no SystemCode stays unbound (null). A SystemCode that matches no restored
        // system becomes -1, so the entry is still bound but to no existing system.
        return new ConstructionCatalog(systems,
            frozen.Glasses.Select((g, i) => new Glass
            {
                Id = i + 1, Code = g.Code, Name = g.Name, Formula = g.Formula, ThicknessMm = g.ThicknessMm,
                MinBillableAreaM2 = g.MinBillableAreaM2,
                ShapedBilling = g.ShapedBilling, ShapedSurchargePercent = g.ShapedSurchargePercent
            }).ToList(),
            frozen.Colors.Select((c, i) => new Catalog.Color
            {
                Id = i + 1, Code = c.Code, Name = c.Name, Kind = c.Kind, PreviewHex = c.PreviewHex
            }).ToList(),
            frozen.Hardware.Select((h, i) => new Hardware
            {
                Id = i + 1, Code = h.Code, Name = h.Name, Kind = h.Kind, Unit = h.Unit,
                ProfileSystemId = h.SystemCode == null
                    ? null : systems.FirstOrDefault(s => ConstructionCatalog.SameCode(s.Code, h.SystemCode))?.Id ?? -1,
                IsArchived = h.IsArchived,
                IsDefault = h.IsDefault
            }).ToList(),
            reinforcements);
    }

    /// <summary>
    /// The freeze may be widened BEFORE it is committed, as a USER CHANGE — it is never
    /// re-read from the database when the job is opened. So there is one way to
    /// bring a kept change up to date: add what the database now has and the kept change
    /// does not mention.
    /// </summary>
    public static FrozenCatalog Complete(FrozenCatalog frozen, FrozenCatalog current)
    {
        // Entries are matched by code only. Any common entry keeps all of the kept values,
        // including its nested profiles, with no field-by-field merge.
        ArgumentNullException.ThrowIfNull(frozen);
        ArgumentNullException.ThrowIfNull(current);
        // THE KEPT CHANGE WINS EVERY COMMON FIELD: the bench priced what its operator saw,
        // and a freeze widened overnight must not overwrite those values. Only what is
        // MISSING is taken from the fresh freeze.
        return new FrozenCatalog
        {
            Systems = Merge(frozen.Systems.Select(kept =>
            {
                // A kept system that the fresh snapshot no longer has is returned unchanged.
                if (current.Systems.FirstOrDefault(c => ConstructionCatalog.SameCode(c.Code, kept.Code)) is not { } now)
                {
                    return kept;
                }
                // Holds the kept system's profile codes, trimmed and case-insensitive, to judge
                // which fresh rules refer to new profiles.
                HashSet<string> known = Codes();
                known.UnionWith(kept.Profiles.Select(p => p.Code.Trim()));
                // A fresh rule is added only if it involves a profile the kept change lacks.
                return kept with
                {
                    Profiles = Merge(kept.Profiles, now.Profiles, p => p.Code),
                    Rules = kept.Rules.Concat(now.Rules.Where(r =>
                            (r.FrameCode != null && !Contains(known, r.FrameCode)) ||
                            (r.TargetCode != null && !Contains(known, r.TargetCode))))
                        .ToList()
                };
            }).ToList(), current.Systems, s => s.Code),
            Glasses = Merge(frozen.Glasses, current.Glasses, g => g.Code),
            Colors = Merge(frozen.Colors, current.Colors, c => c.Code),
            Hardware = Merge(frozen.Hardware, current.Hardware, h => h.Code),
            Reinforcements = Merge(frozen.Reinforcements, current.Reinforcements, r => r.Code)
        };
    }

    /// <summary>
    /// A rename of a system carries the hardware bound to it along. One choke point, so the
    /// bench rename and the catalog's own editor mean the same thing.
    /// </summary>
    public static FrozenCatalog RenameSystem(FrozenCatalog frozen, string oldCode, string newCode)
    {
        // Only the system code and the SystemCode of bound hardware change. Profile codes, rules
        // and unbound hardware are left untouched.
        ArgumentNullException.ThrowIfNull(frozen);
        string Renamed(string code) => ConstructionCatalog.SameCode(code, oldCode) ? newCode : code;
        return frozen with
        {
            Systems = frozen.Systems.Select(s => s with { Code = Renamed(s.Code) }).ToList(),
            Hardware = frozen.Hardware.Select(h => h with { SystemCode = Renamed(h.SystemCode) }).ToList()
        };
    }

    /// <summary>
    /// A rename of a PROFILE — inside the system that owns it, because another system may
    /// legitimately carry the same code. Every rule that named it points at it afterwards.
    /// </summary>
    public static FrozenCatalog RenameProfile(FrozenCatalog frozen, string systemCode, string oldCode, string newCode)
    {
        // Only the matching system is rewritten, both its profiles and the frame and target codes
        // of its rules. The same profile code in another system keeps its old value.
        ArgumentNullException.ThrowIfNull(frozen);
        string Renamed(string code) => ConstructionCatalog.SameCode(code, oldCode) ? newCode : code;
        return frozen with
        {
            Systems = frozen.Systems.Select(s => ConstructionCatalog.SameCode(s.Code, systemCode)
                ? s with
                {
                    Profiles = s.Profiles.Select(p => p with { Code = Renamed(p.Code) }).ToList(),
                    Rules = s.Rules.Select(r => r with { FrameCode = Renamed(r.FrameCode), TargetCode = Renamed(r.TargetCode) }).ToList()
                }
                : s).ToList()
        };
    }

    /// <summary>
    /// A rename of a material code, of the given kind only. A renamed reinforcement is
    /// followed by the profiles that refer to it.
    /// </summary>
    public static FrozenCatalog RenameMaterial(FrozenCatalog frozen, MaterialKind kind, string oldCode, string newCode)
    {
        // Only the reinforcement case rewrites references, in the profiles of every system. The
        // colour, glass and hardware cases change just the entries' own codes.
        ArgumentNullException.ThrowIfNull(frozen);
        string Renamed(string code) => ConstructionCatalog.SameCode(code, oldCode) ? newCode : code;
        return kind switch
        {
            MaterialKind.Color => frozen with { Colors = frozen.Colors.Select(c => c with { Code = Renamed(c.Code) }).ToList() },
            MaterialKind.Glass => frozen with { Glasses = frozen.Glasses.Select(g => g with { Code = Renamed(g.Code) }).ToList() },
            MaterialKind.Hardware => frozen with { Hardware = frozen.Hardware.Select(h => h with { Code = Renamed(h.Code) }).ToList() },
            MaterialKind.Reinforcement => frozen with
            {
                Reinforcements = frozen.Reinforcements.Select(r => r with { Code = Renamed(r.Code) }).ToList(),
                Systems = frozen.Systems.Select(s => s with
                {
                    Profiles = s.Profiles.Select(p => p with { ReinforcementCode = Renamed(p.ReinforcementCode) }).ToList()
                }).ToList()
            },
            _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, null)
        };
    }

    /// <summary>
    /// This is the one comparer for every code set in this class: ordinal and case-insensitive.
    /// </summary>
    private static HashSet<string> Codes() => new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Stores the trimmed form, so lookups must trim as well, which Contains does.
    /// </summary>
    private static void Add(HashSet<string> codes, string? code)
    {
        if (!string.IsNullOrWhiteSpace(code))
        {
            codes.Add(code.Trim());
        }
    }

    /// <summary>
    /// Trims the probe so it matches the trimmed form that Add stored.
    /// </summary>
    private static bool Contains(HashSet<string> codes, string code) => codes.Contains(code.Trim());

    /// <summary>
    /// Keeps the system's own profile order. Callers sort the result where order matters.
    /// </summary>
    private static IEnumerable<Profile> Used(ProfileSystem system, HashSet<string> codes) =>
        system.Profiles.Where(p => Contains(codes, p.Code));

    /// <summary>
    /// The kept values are the bench's own — the fresh freeze contributes
    /// ONLY what the kept change does not mention at all.
    /// </summary>
    private static List<T> Merge<T>(IReadOnlyList<T> kept, IReadOnlyList<T> added, Func<T, string> code)
    {
        // Kept entries come first in their order, followed by added entries whose code matches no
        // kept entry. For example, kept [A, b] and added [B, C] give [A, b, C], because b and B
        // match. This costs kept×added comparisons.
        List<T> result = new(kept);
        result.AddRange(added.Where(a => kept.All(k => !ConstructionCatalog.SameCode(code(k), code(a)))));
        return result;
    }

    /// <summary>
    /// Null means the rule has no profile on that side. A non-null code must name a profile already
    /// added to this system, or restoring fails.
    /// </summary>
    private static int? IdOf(ProfileSystem system, string? code)
    {
        if (code == null)
        {
            return null;
        }
        Profile profile = system.Profiles.FirstOrDefault(p => ConstructionCatalog.SameCode(p.Code, code))
            ?? throw new FrozenCatalogFormatException("Rule of an unknown profile '" + code + "'.", null);
        return profile.Id;
    }

    /// <summary>
    /// The codes map contains only the included profiles. A rule survives only if every profile id
    /// it holds is in that map, so each surviving rule's codes resolve back through IdOf in
    /// Restore. For example, a rule from frame 7 to target 9 is dropped when profile 9 was not
    /// used.
    /// </summary>
    private static FrozenSystem Copy(ProfileSystem s, HashSet<string> profileCodes, HashSet<string> reinforcements,
        ConstructionCatalog catalog)
    {
        // Profiles are sorted case-insensitively by code so the snapshot's layout is stable across
        // runs.
        List<Profile> profiles = Used(s, profileCodes).OrderBy(p => p.Code, StringComparer.OrdinalIgnoreCase).ToList();
        Dictionary<int, string> codes = profiles.ToDictionary(p => p.Id, p => p.Code);
        // Rules are ordered by kind, then frame code, then target code, for the same stable
        // layout.
        return new FrozenSystem
        {
            Code = s.Code, Name = s.Name, Material = s.Material, Kind = s.Kind,
            WeldAllowancePerEndMm = s.WeldAllowancePerEndMm,
            MinFieldSizeMm = s.MinFieldSizeMm, MinSashWidthMm = s.MinSashWidthMm, MinSashHeightMm = s.MinSashHeightMm,
            MaxSashWidthMm = s.MaxSashWidthMm, MaxSashHeightMm = s.MaxSashHeightMm,
            MaxDoorLeafWidthMm = s.MaxDoorLeafWidthMm, MaxDoorLeafHeightMm = s.MaxDoorLeafHeightMm,
            MullionJoint = s.MullionJoint, ThresholdJoint = s.ThresholdJoint, BeadJoint = s.BeadJoint,
            GlassRounding = s.GlassRounding, ShapedGlassVerified = s.ShapedGlassVerified,
            DoorHingeCount = s.DoorHingeCount,
            SashHandleHeightPercent = s.SashHandleHeightPercent, DoorHandleHeightMm = s.DoorHandleHeightMm,
            MaxSlidingSashWidthMm = s.MaxSlidingSashWidthMm == DomainDefaults.MaxSlidingSashWidthMm ? null : s.MaxSlidingSashWidthMm,
            MaxSlidingSashHeightMm = s.MaxSlidingSashHeightMm == DomainDefaults.MaxSlidingSashHeightMm ? null : s.MaxSlidingSashHeightMm,
            MinShapedSashSideMm = s.MinShapedSashSideMm == DomainDefaults.MinShapedSashSideMm ? null : s.MinShapedSashSideMm,
            MaxShapedSashSlopeDeg = s.MaxShapedSashSlopeDeg == DomainDefaults.MaxShapedSashSlopeDeg ? null : s.MaxShapedSashSlopeDeg,
            ShapedSashLimitsVerified = s.ShapedSashLimitsVerified,
            Profiles = profiles.Select(p => new FrozenProfile
            {
                Code = p.Code, Name = p.Name, Role = p.Role,
                FaceWidthMm = p.FaceWidthMm, DepthMm = p.DepthMm, TrackCount = p.TrackCount,
                ReinforcementCode = ReinforcementPins.Of(p, catalog)?.Code is { } code && Contains(reinforcements, code)
                    ? code : null,
                IsArchived = p.IsArchived, IsDefault = p.IsDefault
            }).ToList(),
            Rules = s.Rules.Where(r => (r.FrameProfileId is not { } f || codes.ContainsKey(f)) &&
                    (r.TargetProfileId is not { } t || codes.ContainsKey(t)))
                .Select(r => new FrozenRule
                {
                    Kind = r.Kind,
                    FrameCode = r.FrameProfileId is { } frame ? codes[frame] : null,
                    TargetCode = r.TargetProfileId is { } target ? codes[target] : null,
                    ValueMm = r.ValueMm, IsVerified = r.IsVerified
                })
                .OrderBy(r => r.Kind).ThenBy(r => r.FrameCode, StringComparer.OrdinalIgnoreCase)
                .ThenBy(r => r.TargetCode, StringComparer.OrdinalIgnoreCase).ToList()
        };
    }

    /// <summary>
    /// Copies field for field without the database Id, which Restore assigns again by position.
    /// </summary>
    private static FrozenGlass Copy(Glass g) => new()
    {
        Code = g.Code, Name = g.Name, Formula = g.Formula, ThicknessMm = g.ThicknessMm,
        MinBillableAreaM2 = g.MinBillableAreaM2,
        ShapedBilling = g.ShapedBilling, ShapedSurchargePercent = g.ShapedSurchargePercent
    };

    /// <summary>
    /// Copies field for field, likewise without the Id.
    /// </summary>
    private static FrozenColor Copy(Catalog.Color c) => new()
    {
        Code = c.Code, Name = c.Name, Kind = c.Kind, PreviewHex = c.PreviewHex
    };

    /// <summary>
    /// Copies field for field, likewise without the Id. Profiles refer to this entry by code.
    /// </summary>
    private static FrozenReinforcement Copy(Reinforcement r) => new()
    {
        Code = r.Code, Name = r.Name, ThicknessMm = r.ThicknessMm, EndDeductionMm = r.EndDeductionMm
    };

    /// <summary>
    /// A bound entry's system code comes from the catalog by id, then from the navigation property,
    /// and otherwise is the empty string. That keeps it non-null, so it stays distinguishable from
    /// unbound hardware, which gets null.
    /// </summary>
    private static FrozenHardware Copy(Hardware h, ConstructionCatalog catalog) => new()
    {
        Code = h.Code, Name = h.Name, Kind = h.Kind, Unit = h.Unit,
        SystemCode = h.ProfileSystemId is { } id
            ? catalog.Systems.FirstOrDefault(s => s.Id == id)?.Code ?? h.ProfileSystem?.Code ?? string.Empty
            : null,
        IsArchived = h.IsArchived,
        IsDefault = h.IsDefault
    };
}
