/*
 * Loads, validates and replaces the glazing rules of one profile system, and lists where a bead
 * profile or gasket is used, grouped by system code. Each public method opens its own short-lived
 * context from the factory. Saving runs the same per-row validation as ValidateAsync and writes
 * nothing unless every row passes.
 */
using System.Globalization;
using Microsoft.EntityFrameworkCore;
using RalraRa.Core.Catalog;
using RalraRa.Core.Catalog.Validation;
using RalraRa.Core.Common;
namespace RalraRa.Data.Services;

public sealed record GlazingUse(string SystemCode,IReadOnlyList<string> Ranges);
public sealed record GlazingRowError(int Index,ValidationError Error);
public sealed class GlazingTableService
{
 private readonly IDbContextFactory<RalraRaDbContext> _dbFactory;
 public GlazingTableService(IDbContextFactory<RalraRaDbContext> dbFactory) => _dbFactory=dbFactory;
 public async Task<IReadOnlyList<GlazingRule>> LoadAsync(int systemId,CancellationToken cancellationToken=default){await using var db=await _dbFactory.CreateDbContextAsync(cancellationToken);return Sorted(await db.GlazingRules.AsNoTracking().Where(r=>r.ProfileSystemId==systemId).ToListAsync(cancellationToken));}
 /// <summary>
 /// SingleAsync throws when no system has the id; all hardware is loaded for the validator.
 /// </summary>
 public async Task<IReadOnlyList<GlazingRowError>> ValidateAsync(int systemId,IReadOnlyList<GlazingRule> rows,CancellationToken cancellationToken=default){ ArgumentNullException.ThrowIfNull(rows); await using var db=await _dbFactory.CreateDbContextAsync(cancellationToken); var system=await db.ProfileSystems.AsNoTracking().Include(s=>s.Profiles).SingleAsync(s=>s.Id==systemId,cancellationToken); return Validate(system,await db.Hardware.AsNoTracking().ToListAsync(cancellationToken),rows);}
 /// <summary>
 /// The whole rule set is replaced: old rules are removed and each row is added as a new entity
 /// copying only the range, bead and gaskets, so incoming ids are not kept.
 /// </summary>
 public async Task<IReadOnlyList<GlazingRowError>> SaveAsync(int systemId,IReadOnlyList<GlazingRule> rows,CancellationToken cancellationToken=default){ ArgumentNullException.ThrowIfNull(rows); await using var db=await _dbFactory.CreateDbContextAsync(cancellationToken); var system=await db.ProfileSystems.Include(s=>s.Profiles).Include(s=>s.GlazingRules).SingleAsync(s=>s.Id==systemId,cancellationToken); var errors=Validate(system,await db.Hardware.AsNoTracking().ToListAsync(cancellationToken),rows); if(errors.Count>0)return errors; db.GlazingRules.RemoveRange(system.GlazingRules); foreach(var source in rows)db.GlazingRules.Add(new GlazingRule{ProfileSystemId=systemId,FromMm=source.FromMm,ToMm=source.ToMm,BeadProfileId=source.BeadProfileId,InnerGasketId=source.InnerGasketId,OuterGasketId=source.OuterGasketId}); await db.SaveChangesAsync(cancellationToken); return Array.Empty<GlazingRowError>();}
 public async Task<IReadOnlyList<GlazingUse>> FindBeadUsesAsync(int profileId,CancellationToken cancellationToken=default){await using var db=await _dbFactory.CreateDbContextAsync(cancellationToken);return await UsesAsync(db,r=>r.BeadProfileId==profileId,cancellationToken);}
 public async Task<IReadOnlyList<GlazingUse>> FindGasketUsesAsync(int hardwareId,CancellationToken cancellationToken=default){await using var db=await _dbFactory.CreateDbContextAsync(cancellationToken);return await UsesAsync(db,r=>r.InnerGasketId==hardwareId||r.OuterGasketId==hardwareId,cancellationToken);}
 /// <summary>
 /// A single thickness prints once, a span with an en dash: FromMm 24 and ToMm 24 give the
 /// formatted 24 alone, while 24 and 32 give both values joined by the dash.
 /// </summary>
 public static string RangeText(GlazingRule row)=>row is null?throw new ArgumentNullException(nameof(row)):row.FromMm==row.ToMm?DecimalParser.Format(row.FromMm):string.Create(CultureInfo.InvariantCulture,$"{DecimalParser.Format(row.FromMm)}–{DecimalParser.Format(row.ToMm)}");
 /// <summary>
 /// Ties on both bounds fall back to Id, so the order is stable for equal ranges.
 /// </summary>
 internal static IReadOnlyList<GlazingRule> Sorted(IEnumerable<GlazingRule> rows)=>rows.OrderBy(r=>r.FromMm).ThenBy(r=>r.ToMm).ThenBy(r=>r.Id).ToList();
 /// <summary>
 /// Each row is checked against copies of the other rows that carry only the system id and range,
 /// so the validator compares ranges without the other fields; the row itself gets its system id
 /// set in place. Errors carry the row index, so a fault in the third row reports index 2.
 /// </summary>
 private static IReadOnlyList<GlazingRowError> Validate(ProfileSystem system,IReadOnlyList<Hardware> hardware,IReadOnlyList<GlazingRule> rows){var errors=new List<GlazingRowError>();for(var i=0;i<rows.Count;i++){var row=rows[i];row.ProfileSystemId=system.Id;var others=rows.Where((_,j)=>j!=i).Select(r=>new GlazingRule{ProfileSystemId=system.Id,FromMm=r.FromMm,ToMm=r.ToMm});errors.AddRange(GlazingRuleValidator.Validate(row,system,hardware,others).Select(e=>new GlazingRowError(i,e)));}return errors;}
 /// <summary>
 /// Within each system the ranges keep their Sorted order, while the systems are ordered by code
 /// ignoring case.
 /// </summary>
 private static async Task<IReadOnlyList<GlazingUse>> UsesAsync(RalraRaDbContext db,System.Linq.Expressions.Expression<Func<GlazingRule,bool>> uses,CancellationToken cancellationToken){ var rows=await db.GlazingRules.AsNoTracking().Where(uses).ToListAsync(cancellationToken); var systems=await db.ProfileSystems.AsNoTracking().ToDictionaryAsync(s=>s.Id,s=>s.Code,cancellationToken); return Sorted(rows).GroupBy(r=>systems[r.ProfileSystemId]).OrderBy(g=>g.Key,StringComparer.OrdinalIgnoreCase).Select(g=>new GlazingUse(g.Key,g.Select(RangeText).ToList())).ToList();}
}
