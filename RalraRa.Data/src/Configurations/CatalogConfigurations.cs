/*
 * Entity Framework Core model rules for the catalog, pricing and cutting tables. Two shared
 * helpers give every Code a required, length-capped, case-insensitive column and every Name a
 * required, length-capped one. A third spreads each Money value into an amount column and a
 * currency column on the owner's table. Each configuration adds unique indexes, including filtered
 * ones that allow one default row per group. Links to shared catalog items use Restrict, so
 * referenced rows cannot be deleted, while rules, colour prices and run orders cascade with their
 * parent.
 */
using System;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RalraRa.Core.Catalog;
using RalraRa.Core.Cutting;
using RalraRa.Core.Pricing;
using P = RalraRa.Core.Catalog.Profile;

namespace RalraRa.Data.Configurations;

/// <summary>Shared shape helpers for the catalog entity configurations.</summary>
internal static class MappingExtensions
{
    // Code compares case-insensitively — SQLite's default collation (BINARY) is
    // case-sensitive, so without this the one-per-code unique index would let a case
    // variant of an existing code through.
    public const string NoCase = "NOCASE";

    /// <summary>
    /// The NOCASE collation also applies to every unique index built on this column, so with a
    /// unique Code index "AB-1" and "ab-1" collide.
    /// </summary>
    public static PropertyBuilder<string> IsCode(this PropertyBuilder<string> property) =>
        property.IsRequired().HasMaxLength(CatalogLimits.CodeMaxLength).UseCollation(NoCase);

    /// <summary>
    /// Names get no special collation, so they compare case-sensitively and carry no uniqueness
    /// rule here.
    /// </summary>
    public static PropertyBuilder<string> IsName(this PropertyBuilder<string> property) =>
        property.IsRequired().HasMaxLength(CatalogLimits.NameMaxLength);

    /// <summary>Maps a Money value object to an amount column and a currency column.</summary>
    public static void MapMoney<TEntity>(this EntityTypeBuilder<TEntity> builder,
        Expression<Func<TEntity, Money>> property, string prefix) where TEntity : class
    {
        // Maps the value as a complex property with no table of its own, naming the columns from
        // the prefix: "Price" gives PriceAmount and PriceCurrency. Currency is stored as its
        // string form, capped at 3 characters.
        builder.ComplexProperty(property, money =>
        {
            money.Property(m => m.Amount).HasColumnName(prefix + "Amount");
            money.Property(m => m.Currency).HasColumnName(prefix + "Currency")
                .HasConversion<string>().HasMaxLength(3);
        });
    }
}

/// <summary>The Profile Systems root — mostly plain columns.</summary>
internal sealed class ProfileSystemConfiguration : IEntityTypeConfiguration<ProfileSystem>
{
    public void Configure(EntityTypeBuilder<ProfileSystem> builder)
    {
        builder.Property(s => s.Code).IsCode();
        builder.HasIndex(s => s.Code).IsUnique();
        builder.Property(s => s.Name).IsName();
        builder.Property(s => s.Manufacturer).HasMaxLength(100);
        // The database default applies when an insert sends no value for the column.
        builder.Property(s => s.StockBarLengths).IsRequired().HasMaxLength(100)
            .HasDefaultValue(StockLengths.Default);

        // Restrict blocks deleting a system that still has profiles. Its compatibility rules and
        // glazing rules cascade and are deleted with it; neither has a navigation back to the
        // system.
        builder.HasMany(s => s.Profiles).WithOne(p => p.ProfileSystem!)
            .HasForeignKey(p => p.ProfileSystemId)
            .OnDelete(DeleteBehavior.Restrict);
        builder.HasMany(s => s.Rules)
            .WithOne()
            .HasForeignKey(r => r.ProfileSystemId)
            .OnDelete(DeleteBehavior.Cascade);
        builder.HasMany(s => s.GlazingRules)
            .WithOne()
            .HasForeignKey(r => r.ProfileSystemId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}

/// <summary>A glazing-pack rule — trivial columns, joins to beads and gaskets.</summary>
internal sealed class GlazingRuleConfiguration : IEntityTypeConfiguration<GlazingRule>
{
    public void Configure(EntityTypeBuilder<GlazingRule> builder)
    {
        builder.ToTable("GlazingRules");
        // Not unique, so several rules may share a system and FromMm value; the index only speeds
        // lookups by system and FromMm.
        builder.HasIndex(r => new { r.ProfileSystemId, r.FromMm });

        // All three links are Restrict, so a bead profile or gasket used by any glazing rule
        // cannot be deleted while that rule exists.
        builder.HasOne<Profile>(r => r.BeadProfile)
            .WithMany()
            .HasForeignKey(r => r.BeadProfileId)
            .OnDelete(DeleteBehavior.Restrict);
        builder.HasOne<Hardware>(r => r.InnerGasket)
            .WithMany()
            .HasForeignKey(r => r.InnerGasketId)
            .OnDelete(DeleteBehavior.Restrict);
        builder.HasOne<Hardware>(r => r.OuterGasket)
            .WithMany()
            .HasForeignKey(r => r.OuterGasketId)
            .OnDelete(DeleteBehavior.Restrict);
    }
}

/// <summary>A profile — Money value object plus per-colour price children.</summary>
internal sealed class ProfileConfiguration : IEntityTypeConfiguration<P>
{
    public void Configure(EntityTypeBuilder<P> builder)
    {
        builder.Property(p => p.Code).IsCode();
        // Codes are unique within a system, not across systems. The column's NOCASE collation
        // makes this check case-insensitive too.
        builder.HasIndex(p => new { p.ProfileSystemId, p.Code }).IsUnique();
        // One default per (system, role) — filtered so non-defaults are unconstrained.
        builder.HasIndex(p => new { p.ProfileSystemId, p.Role }).IsUnique()
            .HasFilter("\"IsDefault\" = 1");
        builder.Property(p => p.Name).IsName();
        builder.MapMoney(p => p.Price, "Price");
        // A reinforcement referenced by any profile cannot be deleted.
        builder.HasOne(p => p.Reinforcement)
            .WithMany()
            .HasForeignKey(p => p.ReinforcementId)
            .OnDelete(DeleteBehavior.Restrict);
        // Colour price overrides belong to their profile and are removed with it.
        builder.HasMany(p => p.ColorPrices)
            .WithOne(cp => cp.Profile)
            .HasForeignKey(cp => cp.ProfileId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}

/// <summary>A per-colour price override — its Money value object plus the colour.</summary>
internal sealed class ProfileColorPriceConfiguration : IEntityTypeConfiguration<ProfileColorPrice>
{
    public void Configure(EntityTypeBuilder<ProfileColorPrice> builder)
    {
        // At most one price override per profile and colour pair.
        builder.HasIndex(cp => new { cp.ProfileId, cp.ColorId }).IsUnique();
        builder.MapMoney(cp => cp.Price, "Price");
        // A colour used by any override cannot be deleted.
        builder.HasOne(cp => cp.Color)
            .WithMany()
            .HasForeignKey(cp => cp.ColorId)
            .OnDelete(DeleteBehavior.Restrict);
    }
}

/// <summary>A compatibility rule — trivial columns, joins to the two profiles.</summary>
internal sealed class ProfileRuleConfiguration : IEntityTypeConfiguration<ProfileRule>
{
    public void Configure(EntityTypeBuilder<ProfileRule> builder)
    {
        builder.Property(r => r.Note).HasMaxLength(CatalogLimits.NoteMaxLength);
        // Allows one rule per kind for each frame and target pair within a system.
        builder.HasIndex(r => new { r.ProfileSystemId, r.Kind, r.FrameProfileId, r.TargetProfileId })
            .IsUnique();
        // Both links point at profiles with Restrict, so a profile named in any rule as frame or
        // target cannot be deleted.
        builder.HasOne(r => r.FrameProfile)
            .WithMany()
            .HasForeignKey(r => r.FrameProfileId)
            .OnDelete(DeleteBehavior.Restrict);
        builder.HasOne(r => r.TargetProfile)
            .WithMany()
            .HasForeignKey(r => r.TargetProfileId)
            .OnDelete(DeleteBehavior.Restrict);
    }
}

/// <summary>A reinforcement — Money value object.</summary>
internal sealed class ReinforcementConfiguration : IEntityTypeConfiguration<Reinforcement>
{
    public void Configure(EntityTypeBuilder<Reinforcement> builder)
    {
        builder.Property(r => r.Code).IsCode();
        builder.HasIndex(r => r.Code).IsUnique();
        builder.Property(r => r.Name).IsName();
        builder.MapMoney(r => r.Price, "Price");
        builder.Property(r => r.StockBarLengths).IsRequired().HasMaxLength(100)
            .HasDefaultValue(StockLengths.Default);
    }
}

/// <summary>A glass — Money value object, table name spelled out.</summary>
internal sealed class GlassConfiguration : IEntityTypeConfiguration<Glass>
{
    public void Configure(EntityTypeBuilder<Glass> builder)
    {
        // The table name is fixed as "Glass" rather than left to convention.
        builder.ToTable("Glass");
        builder.Property(g => g.Code).IsCode();
        builder.HasIndex(g => g.Code).IsUnique();
        builder.Property(g => g.Name).IsName();
        builder.Property(g => g.Formula).HasMaxLength(100);
        // The prefix yields PricePerM2Amount and PricePerM2Currency columns.
        builder.MapMoney(g => g.PricePerM2, "PricePerM2");
    }
}

/// <summary>An extra — plain columns, table name spelled out.</summary>
internal sealed class ExtraConfiguration : IEntityTypeConfiguration<Extra>
{
    public void Configure(EntityTypeBuilder<Extra> builder)
    {
        builder.ToTable("Extras");
        builder.Property(e => e.Code).IsCode();
        builder.HasIndex(e => e.Code).IsUnique();
        builder.Property(e => e.Name).IsName();
    }
}

/// <summary>A hardware item — Money value object plus the system link.</summary>
internal sealed class HardwareConfiguration : IEntityTypeConfiguration<Hardware>
{
    public void Configure(EntityTypeBuilder<Hardware> builder)
    {
        builder.ToTable("Hardware");
        builder.Property(h => h.Code).IsCode();
        builder.HasIndex(h => h.Code).IsUnique();
        builder.Property(h => h.Name).IsName();
        // SQLite treats NULLs as distinct in unique indexes, so the per-system default index below
        // cannot stop two universal items of one kind from both being defaults. The second
        // filtered index, limited to null-system rows, covers that case.
        builder.MapMoney(h => h.Price, "Price");
        // One default per (system, kind) for system-specific items.
        builder.HasIndex(h => new { h.ProfileSystemId, h.Kind }, "IX_Hardware_SystemDefault")
            .IsUnique().HasFilter("\"IsDefault\" = 1");
        // One default per kind among the universal (system-null) items.
        builder.HasIndex(h => h.Kind, "IX_Hardware_UniversalDefault")
            .IsUnique().HasFilter("\"IsDefault\" = 1 AND \"ProfileSystemId\" IS NULL");
        // The system link is optional because universal items carry none. A system referenced by
        // hardware cannot be deleted.
        builder.HasOne(h => h.ProfileSystem)
            .WithMany()
            .HasForeignKey(h => h.ProfileSystemId)
            .OnDelete(DeleteBehavior.Restrict);
    }
}

/// <summary>A colour — plain columns.</summary>
internal sealed class ColorConfiguration : IEntityTypeConfiguration<Color>
{
    public void Configure(EntityTypeBuilder<Color> builder)
    {
        builder.Property(c => c.Code).IsCode();
        builder.HasIndex(c => c.Code).IsUnique();
        builder.Property(c => c.Name).IsName();
        builder.Property(c => c.PreviewHex).HasMaxLength(9);
    }
}

/// <summary>A currency rate — one row per currency.</summary>
internal sealed class CurrencyRateConfiguration : IEntityTypeConfiguration<CurrencyRate>
{
    public void Configure(EntityTypeBuilder<CurrencyRate> builder)
    {
        // At most one rate row per currency.
        builder.HasIndex(r => r.Currency).IsUnique();
    }
}

/// <summary>The company identity row — its key is assigned, never generated.</summary>
internal sealed class CompanySettingsConfiguration : IEntityTypeConfiguration<CompanySettings>
{
    public void Configure(EntityTypeBuilder<CompanySettings> builder)
    {
        builder.ToTable("CompanySettings");
        // The caller must supply Id; inserting a second row with the same Id fails on the primary
        // key.
        builder.Property(c => c.Id).ValueGeneratedNever();
        builder.Property(c => c.Name).HasMaxLength(200);
        builder.Property(c => c.TaxId).HasMaxLength(100);
        builder.Property(c => c.Address).HasMaxLength(200);
        builder.Property(c => c.Phone).HasMaxLength(100);
        builder.Property(c => c.Email).HasMaxLength(100);
        builder.Property(c => c.Website).HasMaxLength(100);
        builder.Property(c => c.BankName).HasMaxLength(100);
        builder.Property(c => c.Iban).HasMaxLength(100);
        builder.Property(c => c.LogoContentType).HasMaxLength(32);
        // The three terms texts are each capped at 4000 characters.
        builder.Property(c => c.QuoteTermsKa).HasMaxLength(4000);
        builder.Property(c => c.QuoteTermsEn).HasMaxLength(4000);
        builder.Property(c => c.QuoteTermsRu).HasMaxLength(4000);
    }
}

/// <summary>A leftover reusable bar piece.</summary>
internal sealed class OffcutConfiguration : IEntityTypeConfiguration<Offcut>
{
    public void Configure(EntityTypeBuilder<Offcut> builder)
    {
        // Reinforcement offcuts carry no system, so the column takes null although the Core
        // property is declared non-nullable.
        builder.Property(o => o.SystemCode).IsRequired(false).HasMaxLength(50);
        // Code is required here, while ColorCode below is only length-capped.
        builder.Property(o => o.Code).IsRequired().HasMaxLength(50);
        builder.Property(o => o.ColorCode).HasMaxLength(50);
        builder.Property(o => o.SourceOrderNumber).HasMaxLength(100);
        builder.Property(o => o.Note).HasMaxLength(500);
        // Key gets no column, so queries translated to SQL cannot filter or sort on it.
        builder.Ignore(o => o.Key);
        // Not unique: many offcuts may share the same code and colour, and the index only speeds
        // lookups by that pair.
        builder.HasIndex(o => new { o.Code, o.ColorCode });
    }
}

/// <summary>A persisted cutting-plan run.</summary>
internal sealed class CuttingRunConfiguration : IEntityTypeConfiguration<CuttingRun>
{
    public void Configure(EntityTypeBuilder<CuttingRun> builder)
    {
        builder.Property(r => r.OrderNumbers).IsRequired().HasMaxLength(500);
        // The plan body is one JSON blob.
        builder.Property(r => r.PlanJson).IsRequired();
        // Rows reached through Orders have no navigation back to the run and are deleted along
        // with it.
        builder.HasMany(r => r.Orders).WithOne().HasForeignKey(o => o.CuttingRunId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
