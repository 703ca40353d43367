/*
 * Resolves which profiles a construction uses from a profile system, records a validation error
 * for each missing or unknown code, and then answers per-node profile lookups and rule lookups
 * against that same system. Resolve builds an instance only when a frame was found and the call
 * added no errors, because the constructor is private and called nowhere else. An explicit code is
 * matched by ConstructionCatalog.SameCode plus role; without a code each role falls back to the
 * system default from system.Of. The per-node methods look up node-specific codes again and throw
 * when nothing matches. The rule methods search the system's rules by kind, frame id and target
 * id, and return null or false when no rule exists.
 */
using RalraRa.Core.Catalog;
using RalraRa.Core.Common;

namespace RalraRa.Core.Constructions;

/// <summary>
/// 建構所用的異形材：由建構的料號或系統預設解出,格子與分割另可用自己的料號在同一系統中查找。
/// </summary>
public sealed class ConstructionProfiles
{
    /// <summary>
    /// Message key for a role that is required but has neither a code nor a system default; other
    /// keys in this class are literal strings.
    /// </summary>
    internal const string ProfileMissingKey = "Validation_Construction_ProfileMissing";

    /// <summary>
    /// Kept so per-node lookups and rule lookups search the same system the construction was
    /// resolved against.
    /// </summary>
    private readonly ProfileSystem _system;
    private ConstructionProfiles(ProfileSystem system, Profile frame, Profile sash, Profile mullion,
                                 Profile transom, Profile threshold, Profile bead, Profile stulp,
                                 Profile cap = null, Profile pressurePlate = null, Profile ventFrame = null)
    {
        Cap = cap;
        PressurePlate = pressurePlate;
        VentFrame = ventFrame;
        _system = system; Frame = frame; Sash = sash; Mullion = mullion;
        Transom = transom; Threshold = threshold; Bead = bead; Stulp = stulp;
    }

    public Profile Frame { get; }
    /// <summary>帽蓋型材;系統標準做了 null 就沒有,幕牆之外永遠沒有(<see cref="ProfileSystem.Cap"/>)。</summary>
    public Profile Cap { get; }
    /// <summary>壓緊板;只有幕牆才有。</summary>
    public Profile PressurePlate { get; }
    /// <summary>開扇框;只有幕牆才有。</summary>
    public Profile VentFrame { get; }
    public Profile Sash { get; }
    public Profile Mullion { get; }
    public Profile Transom { get; }
    public Profile Threshold { get; }
    public Profile Bead { get; }
    public Profile Stulp { get; }

    /// <summary>
    /// 依網格與建構解出要用的型材;缺型錯誤會記進 <paramref name="errors"/>。
    /// 依網格判斷而來的缺型(如有鉗/竪料必須指定)一定報錯;名稱寫錯卻查不到才無條件報。
    /// </summary>
    public static ConstructionProfiles Resolve(
        Construction construction, ProfileSystem system, List<ValidationError> errors)
    {
        ArgumentNullException.ThrowIfNull(construction);
        ArgumentNullException.ThrowIfNull(system);
        ArgumentNullException.ThrowIfNull(errors);

        // The caller may pass a list that already holds errors, so success is judged only by
        // whether this call added any.
        var errorsBefore = errors.Count;

        // Stulp splits are removed from the dividers, so they never make a mullion or transom
        // required; they only require the stulp profile.
        var stulpSplits = construction.Stulps.ToList();
        var dividers = construction.Nodes.OfType<SplitNode>().Except(stulpSplits).ToList();
        var curtainWall = construction.Type == ConstructionType.CurtainWall;
        // A pane that names its own sash code does not require the construction sash; that code is
        // checked on its own further down.
        var needsSash = construction.Fields.Any(f => f.Fill.HasSash() && f.SashProfileCode is null);
        // A curtain wall always requires a mullion (it becomes the frame) and a transom; otherwise
        // only dividers without their own code count.
        var needsMullion = curtainWall || dividers.Any(s => s.Orientation is SplitOrientation.Vertical && s.ProfileCode is null);
        var needsTransom = curtainWall || dividers.Any(s => s.Orientation is SplitOrientation.Horizontal && s.ProfileCode is null);

        // 幕牆:框即牆竪料,蓋/壓板/開扇框來自標準。
        var frame = curtainWall ? null : Pick(system, construction.FrameProfileCode, ProfileRole.Frame, true, errors);
        var sash = Pick(system, construction.SashProfileCode, ProfileRole.Sash, needsSash, errors);
        var mullion = Pick(system, construction.MullionProfileCode, ProfileRole.Mullion, needsMullion, errors);
        // If no mullion resolves, frame stays null here, and the mullion error has already been
        // recorded because needsMullion is true.
        if (curtainWall) frame = mullion; // 幕牆的「框」就是牆竪料,沒有另外一支

        Profile transom;
        if (construction.TransomProfileCode is not null)
        {
            // An explicit transom code may also match a profile whose role is Mullion.
            transom = Pick(system, construction.TransomProfileCode, ProfileRole.Transom, needsTransom,
                           errors, ProfileRole.Mullion);
        }
        else
        {
            // The fallback order is the system transom default, then the resolved mullion, then
            // the system mullion default; for example, with no transom default and a mullion code
            // that resolves to M1, the transom is M1.
            transom = system.Of(ProfileRole.Transom) ?? mullion ?? system.Of(ProfileRole.Mullion);
            if (transom is null && needsTransom)
                errors.Add(new ValidationError(nameof(Construction.TransomProfileCode), ProfileMissingKey, ProfileRole.Transom));
        }

        // A threshold is required only when the construction has one.
        var threshold = Pick(system, construction.ThresholdProfileCode, ProfileRole.Threshold,
                             construction.HasThreshold, errors);
        // Every stulp split shares this one profile.
        var stulp = Pick(system, construction.StulpProfileCode, ProfileRole.Stulp, stulpSplits.Count > 0, errors);

        // A bead is never required. A curtain wall skips it, and NoBead skips it only when no bead
        // code is given, so an explicit code overrides NoBead.
        var bead = curtainWall || (construction is { NoBead: true, BeadProfileCode: null })
            ? null
            : Pick(system, construction.BeadProfileCode, ProfileRole.Bead, false, errors);

        // A curtain wall requires a cap and a pressure plate, but requires a vent frame only when
        // some pane has a sash fill.
        var cap = curtainWall ? Pick(system, construction.CapProfileCode, ProfileRole.Cap, true, errors) : null;
        var pressurePlate = curtainWall
            ? Pick(system, construction.PressurePlateProfileCode, ProfileRole.PressurePlate, true, errors)
            : null;

        var ventFrame = curtainWall
            ? Pick(system, construction.VentFrameProfileCode, ProfileRole.VentFrame,
                   construction.Fields.Any(f => f.Fill.HasSash()), errors)
            : null;

        // Node-level codes are reported under the node id instead of a construction property name;
        // a divider code may match either a mullion or a transom role.
        foreach (var split in dividers.Where(s => s.ProfileCode is not null && Find(system, s.ProfileCode, DividerRoles) is null))
            errors.Add(new ValidationError(split.Id.ToString(), "Validation_Construction_ProfileNotFound", split.ProfileCode));
        foreach (var field in construction.Fields.Where(f => f.SashProfileCode is not null && Find(system, f.SashProfileCode, SashRoles) is null))
            errors.Add(new ValidationError(field.Id.ToString(), "Validation_Construction_ProfileNotFound", field.SashProfileCode));
        // Bead codes are checked only on glazed panes outside curtain walls.
        foreach (var field in construction.Fields.Where(f =>
            !curtainWall && MaterialUsage.IsGlazed(f) && f.BeadProfileCode is not null && Find(system, f.BeadProfileCode, BeadRoles) is null))
            errors.Add(new ValidationError(field.Id.ToString(), "Validation_Construction_ProfileNotFound", field.BeadProfileCode));

        return frame is not null && errors.Count <= errorsBefore
            ? new ConstructionProfiles(system, frame, sash, mullion, transom,
                                       threshold, bead, stulp, cap, pressurePlate, ventFrame)
            : null;
    }

    /// <summary>依框材與目材查這支系統的一條規則。沒有規則就是 null,絕不由此回算。</summary>
    public decimal? Rule(ProfileRuleKind kind, Profile frame, Profile target)
        => Find(kind, frame, target)?.ValueMm;

    /// <summary>玻璃扣除:先查承載材的規則,查不到再查扇(沒有扇就用框)的。
    /// 都沒有規則就回 null,由呼叫方處理,絕不臆測。</summary>
    public ProfileRule GlassRule(Profile holder, Profile sash)
        => Find(ProfileRuleKind.GlassDeduction, holder, target: null)
        ?? Find(ProfileRuleKind.GlassDeduction, sash ?? Frame, target: null);

    /// <summary>壓條扣除:依承載材、扇、框的順序查;都查不到回 null,不臆測。</summary>
    public ProfileRule BeadRule(Profile holder, Profile sash, Profile bead)
        => BeadRuleOf(holder, bead) ?? (sash is null ? null : BeadRuleOf(sash, bead)) ?? BeadRuleOf(Frame, bead);

    /// <summary>
    /// 一格該填的壓條。幕牆系統沒有壓條(由蓋與板取代),回 null。
    /// 格子可指定 <c>BeadProfileCode</c> 換另一支壓條;沒指定就用這個建構的。
    /// </summary>
    public Profile BeadFor(FieldNode pane)
    {
        ArgumentNullException.ThrowIfNull(pane);
        // Returns null for a curtain-wall system, and also whenever a cap was resolved, which
        // happens only when the construction is a curtain wall.
        if (_system.Kind == SystemKind.CurtainWall || Cap is not null) return null; // 幕牆是蓋與板,Cap 是它唯一的形狀
        var code = pane.BeadProfileCode;
        return code is null
            ? Bead
            : Find(_system, code, BeadRoles) ?? throw new InvalidOperationException("Bead profile was not resolved.");
    }

    /// <summary>先查承載材扣這支壓條的規則,沒有再查承載材的通用壓條規則。</summary>
    ProfileRule BeadRuleOf(Profile holder, Profile bead)
        => Find(ProfileRuleKind.BeadDeduction, holder, bead) ?? Find(ProfileRuleKind.BeadDeduction, holder, target: null);

    /// <summary>找這一對框材/目材的規則。</summary>
    ProfileRule Find(ProfileRuleKind kind, Profile frame, Profile target)
        => _system.Rules.FirstOrDefault(r => r.Kind == kind && r.FrameProfileId == frame.Id && r.TargetProfileId == target?.Id);

    /// <summary>這支竪料/橫料應該用哪支異形材:它自己指定的料號勝過建構的 Mullion/Transom。</summary>
    public Profile DividerFor(SplitNode split)
    {
        ArgumentNullException.ThrowIfNull(split);
        var code = split.ProfileCode;
        // With no code of its own, a vertical split takes Mullion and any other orientation takes
        // Transom.
        var profile = code is null
            ? (split.Orientation is SplitOrientation.Vertical ? Mullion : Transom)
            : Find(_system, code, DividerRoles);
        return profile ?? throw new InvalidOperationException("Divider profile was not resolved.");
    }

    /// <summary>對開扇中梃用的異形材,整個建構共用一支。</summary>
    public Profile StulpFor(SplitNode split)
    {
        ArgumentNullException.ThrowIfNull(split);
        // The split is only null-checked; every stulp gets the same profile.
        return Stulp ?? throw new InvalidOperationException("Stulp profile was not resolved.");
    }

    /// <summary>這支規則在這套系統裡是已核准(true)還是待核准(false)。查不到(沒有規則)回 false:
    /// 沒有數值就等於待核准,與 <see cref="ProfileRule.IsVerified"/> 的缺省方向一致,絕不把不存在的當成已核准。</summary>
    public bool IsVerified(ProfileRuleKind kind, Profile frame, Profile target)
        => Find(kind, frame, target)?.IsVerified ?? false;

    /// <summary>一格該用哪支異形材當扇:格子自己指定(<see cref="FieldNode.SashProfileCode"/>)就用它,否則用這個建構的。
    /// 驗證已保證口徑/歸屬正確;這裡取不到只表示程式順序出錯——那就丟,絕不偷退到建構的。</summary>
    public Profile SashFor(FieldNode field)
    {
        ArgumentNullException.ThrowIfNull(field);
        var code = field.SashProfileCode;
        // A pane's own code is searched only among sash-role profiles, and there is no fallback to
        // the construction sash when it matches nothing.
        Profile profile = code is null ? Sash : Find(_system, code, SashRoles);
        return profile ?? throw new InvalidOperationException("Sash profile was not resolved.");
    }

    /// <summary>
    /// Role sets for node-level codes; DividerRoles lets a vertical split name a transom profile
    /// and the reverse.
    /// </summary>
    static readonly ProfileRole[] DividerRoles = [ProfileRole.Mullion, ProfileRole.Transom];
    static readonly ProfileRole[] SashRoles = [ProfileRole.Sash];
    static readonly ProfileRole[] BeadRoles = [ProfileRole.Bead];

    /// <summary>
    /// If several profiles share a code and an allowed role, the first one in system order wins.
    /// </summary>
    static Profile Find(ProfileSystem system, string code, ProfileRole[] roles)
        => system.Profiles.FirstOrDefault(p => ConstructionCatalog.SameCode(p.Code, code) && roles.Contains(p.Role));

    /// <summary>有料號就按料號查;沒有就退到系統預設。</summary>
    static Profile Pick(ProfileSystem system, string code, ProfileRole role, bool required,
                        List<ValidationError> errors, ProfileRole? alsoAllowed = null)
    {
        // Maps the role to the construction property name that serves as the error key; any role
        // not listed, including Threshold, falls to ThresholdProfileCode.
        var field = role switch
        {
            ProfileRole.Frame => nameof(Construction.FrameProfileCode),
            ProfileRole.Sash => nameof(Construction.SashProfileCode),
            ProfileRole.Mullion => nameof(Construction.MullionProfileCode),
            ProfileRole.Transom => nameof(Construction.TransomProfileCode),
            ProfileRole.Bead => nameof(Construction.BeadProfileCode),
            ProfileRole.Stulp => nameof(Construction.StulpProfileCode),
            ProfileRole.Cap => nameof(Construction.CapProfileCode),
            ProfileRole.PressurePlate => "PressurePlateProfileCode",
            ProfileRole.VentFrame => "VentFrameProfileCode",
            _ => nameof(Construction.ThresholdProfileCode)
        };

        // An explicit code never falls back to the default: if it matches nothing, the error is
        // recorded and null is returned, even when the role is optional.
        if (code is not null)
        {
            var profile = system.Profiles.FirstOrDefault(p => ConstructionCatalog.SameCode(p.Code, code)
                                                      && (p.Role == role || p.Role == alsoAllowed));
            if (profile is null) errors.Add(new ValidationError(field, "Validation_Construction_ProfileNotFound", code));
            return profile;
        }

        var fallback = system.Of(role);
        // A missing default is an error only when the role is required; an optional role just
        // stays null.
        if (fallback is null && required)
            errors.Add(new ValidationError(field, ProfileMissingKey, role));
        return fallback;
    }
}
