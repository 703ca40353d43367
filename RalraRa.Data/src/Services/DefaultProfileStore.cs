/*
 * Saves catalog changes so that entities flagged as default are written in two passes inside one
 * transaction: first with the flag cleared, then with it set. The profile and hardware save
 * methods first hand a new or regrouped item to the catalog default rules, then pass control to
 * SaveAsync.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using RalraRa.Core.Catalog;
namespace RalraRa.Data.Services;

public static class DefaultProfileStore
{ public static async Task SaveAsync(RalraRaDbContext db, CancellationToken cancellationToken = default)
 {
  ArgumentNullException.ThrowIfNull(db);
  // DetectChanges runs first so that property edits on tracked entities show up as Modified before
  // the default-flagged entries are collected.
  db.ChangeTracker.DetectChanges();
  var marked=db.ChangeTracker.Entries<IDefaultable>().Where(e=>e.State is EntityState.Added or EntityState.Modified && e.Entity.IsDefault).Select(e=>e.Entity).ToList();
  // A transaction is opened only when the caller has none; an outer transaction is joined and left
  // for the caller to commit or roll back.
  IDbContextTransaction? transaction=db.Database.CurrentTransaction is null?await db.Database.BeginTransactionAsync(cancellationToken):null;
  // The first save writes every change, including other rows losing the flag, while the marked
  // entities are not default; the second save then sets their flag, and both saves commit together
  // or not at all.
  try{marked.ForEach(static p=>p.IsDefault=false);await db.SaveChangesAsync(cancellationToken);if(marked.Count>0){marked.ForEach(static p=>p.IsDefault=true);await db.SaveChangesAsync(cancellationToken);}if(transaction is not null)await transaction.CommitAsync(cancellationToken);}finally{if(transaction is not null)await transaction.DisposeAsync();}
 }
 public static async Task SaveProfileAsync(RalraRaDbContext db,Profile profile,Profile? existing,CancellationToken cancellationToken=default)
 {
  ArgumentNullException.ThrowIfNull(db);ArgumentNullException.ThrowIfNull(profile);
  // Only a new profile, or one moved to another role or system, has its default flag recomputed; a
  // profile not yet stored is added to the loaded list so it is judged alongside the others.
  if(existing is null||existing.Role!=profile.Role||existing.ProfileSystemId!=profile.ProfileSystemId){profile.IsDefault=false;var all=await db.Profiles.ToListAsync(cancellationToken);var candidates=all.Contains(profile)?all:[..all,profile];DefaultProfiles.AssignNewcomers(candidates,new[]{profile});}
  await SaveAsync(db,cancellationToken);
 }
 public static async Task SaveHardwareAsync(RalraRaDbContext db,Hardware item,Hardware? existing,CancellationToken cancellationToken=default)
 {
  ArgumentNullException.ThrowIfNull(db);ArgumentNullException.ThrowIfNull(item);
  if(existing is null||existing.Kind!=item.Kind||existing.ProfileSystemId!=item.ProfileSystemId){item.IsDefault=false;DefaultHardware.AssignNewcomer(await db.Hardware.ToListAsync(cancellationToken),item);}
  await SaveAsync(db,cancellationToken);
 }
}
