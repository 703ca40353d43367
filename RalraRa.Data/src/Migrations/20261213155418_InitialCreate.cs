/*
 * Builds the SQLite schema from nothing through Entity Framework Core. Up creates 21 tables, each
 * with its primary key and inline foreign keys, then adds the plain and unique indexes; Down drops
 * the same 21 tables. Tables that others point at are created before the tables that reference
 * them, and Down removes referencing tables before the ones they point to. Column types follow
 * SQLite storage: integers and booleans as INTEGER, decimals, dates and times as TEXT, images as
 * BLOB. Each foreign key fixes its delete behaviour, either cascading to dependent rows or
 * refusing while dependents remain.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RalraRa.Data.src.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Like most tables here, Colors has an INTEGER Id with the Sqlite:Autoincrement
            // annotation, so SQLite hands out rising ids and does not reuse them after deletes.
            // Code uses NOCASE collation, so equality tests and its unique index ignore ASCII
            // letter case. SurchargePercent is a decimal stored as TEXT, which keeps its digits as
            // written rather than as a binary floating value. The maxLength values are model
            // metadata only, because SQLite does not enforce a length on TEXT.
            migrationBuilder.CreateTable(
                name: "Colors",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Code = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false, collation: "NOCASE"),
                    Name = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Kind = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    SurchargePercent = table.Column<decimal>(type: "TEXT", nullable: false),
                    PreviewHex = table.Column<string>(type: "TEXT", maxLength: 9, nullable: true),
                    IsArchived = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // ProfileColorPrices later points at this key with a restricting foreign key,
                    // so a color that still has price rows cannot be deleted.
                    table.PrimaryKey("PK_Colors", x => x.Id);
                });

            // CompanySettings holds company fields, VAT and pricing defaults, three QuoteTerms
            // text columns of up to 4000 characters and a nullable Logo BLOB next to its
            // LogoContentType. Its Id has no Sqlite:Autoincrement annotation, unlike every other
            // single-column key in this schema. The seven *AtUtc columns are nullable DateTime
            // values stored as TEXT.
            migrationBuilder.CreateTable(
                name: "CompanySettings",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    TaxId = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    Address = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    Phone = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    Email = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    Website = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    BankName = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    Iban = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    Logo = table.Column<byte[]>(type: "BLOB", nullable: true),
                    LogoContentType = table.Column<string>(type: "TEXT", maxLength: 32, nullable: true),
                    VatEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    VatMode = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    VatRatePercent = table.Column<decimal>(type: "TEXT", nullable: false),
                    DefaultAdvancePercent = table.Column<decimal>(type: "TEXT", nullable: false),
                    DefaultQuoteCurrency = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    LabourPricePerM2 = table.Column<decimal>(type: "TEXT", nullable: false),
                    LabourPricePerItem = table.Column<decimal>(type: "TEXT", nullable: false),
                    DefaultMarkupPercent = table.Column<decimal>(type: "TEXT", nullable: false),
                    QuoteTermsKa = table.Column<string>(type: "TEXT", maxLength: 4000, nullable: true),
                    QuoteTermsEn = table.Column<string>(type: "TEXT", maxLength: 4000, nullable: true),
                    QuoteTermsRu = table.Column<string>(type: "TEXT", maxLength: 4000, nullable: true),
                    ProfilesPinnedAtUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    DefaultProfilesSetAtUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    AbsentBeadsRecordedAtUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    DefaultHardwareSetAtUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    HardwarePinnedAtUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    OrderSnapshotsTakenAtUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    ReinforcementsPinnedAtUtc = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // No table in this schema holds a foreign key to CompanySettings, so deleting
                    // its rows affects no other table.
                    table.PrimaryKey("PK_CompanySettings", x => x.Id);
                });

            // CurrencyRates keeps a RateToGel decimal per Currency, and the unique
            // IX_CurrencyRates_Currency index added later allows one row per currency. Currency
            // has no NOCASE collation, so two values that differ only in letter case count as
            // different currencies.
            migrationBuilder.CreateTable(
                name: "CurrencyRates",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Currency = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    RateToGel = table.Column<decimal>(type: "TEXT", nullable: false),
                    UpdatedAtUtc = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // No foreign key in this schema points at CurrencyRates.
                    table.PrimaryKey("PK_CurrencyRates", x => x.Id);
                });

            // Among the Customers text columns, only Name carries a maxLength, and CreatedAtUtc is
            // required. Orders reference this table through a restricting foreign key, so a
            // customer who still has orders cannot be deleted.
            migrationBuilder.CreateTable(
                name: "Customers",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Phone = table.Column<string>(type: "TEXT", nullable: true),
                    Email = table.Column<string>(type: "TEXT", nullable: true),
                    Address = table.Column<string>(type: "TEXT", nullable: true),
                    TaxId = table.Column<string>(type: "TEXT", nullable: true),
                    Note = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedAtUtc = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Customers", x => x.Id);
                });

            // CuttingRuns store a required PlanJson text, a NewBarCount and a WasteMm decimal per
            // run. OrderNumbers is plain text of up to 500 characters and is separate from the
            // CuttingRunOrders link table, which ties a run to orders by Id.
            migrationBuilder.CreateTable(
                name: "CuttingRuns",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    OrderNumbers = table.Column<string>(type: "TEXT", maxLength: 500, nullable: false),
                    PlanJson = table.Column<string>(type: "TEXT", nullable: false),
                    ConfirmedAtUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    NewBarCount = table.Column<int>(type: "INTEGER", nullable: false),
                    WasteMm = table.Column<decimal>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CuttingRuns", x => x.Id);
                });

            // Extras pair a nullable Cost with a required Price and Currency. AppliesMarkup is a
            // boolean stored as INTEGER 0 or 1. NOCASE together with IX_Extras_Code makes Code
            // unique regardless of ASCII letter case.
            migrationBuilder.CreateTable(
                name: "Extras",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Code = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false, collation: "NOCASE"),
                    Name = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Unit = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    Cost = table.Column<decimal>(type: "TEXT", nullable: true),
                    Price = table.Column<decimal>(type: "TEXT", nullable: false),
                    Currency = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    AppliesMarkup = table.Column<bool>(type: "INTEGER", nullable: false),
                    QuantityRule = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    IsArchived = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Extras", x => x.Id);
                });

            // Glass prices per area through the PricePerM2Amount and PricePerM2Currency pair. The
            // currency half is limited to 3 characters, like every PriceCurrency column here,
            // while the other Currency columns allow 32. MinBillableAreaM2 and
            // ShapedSurchargePercent are required decimals stored as TEXT.
            migrationBuilder.CreateTable(
                name: "Glass",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Code = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false, collation: "NOCASE"),
                    Name = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Formula = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    ThicknessMm = table.Column<decimal>(type: "TEXT", nullable: false),
                    MinBillableAreaM2 = table.Column<decimal>(type: "TEXT", nullable: false),
                    ShapedBilling = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    ShapedSurchargePercent = table.Column<decimal>(type: "TEXT", nullable: false),
                    IsArchived = table.Column<bool>(type: "INTEGER", nullable: false),
                    PricePerM2Amount = table.Column<decimal>(type: "TEXT", nullable: false),
                    PricePerM2Currency = table.Column<string>(type: "TEXT", maxLength: 3, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Glass", x => x.Id);
                });

            // Offcuts hold a Code, an optional SystemCode and ColorCode, and a LengthMm decimal.
            // Unlike the catalog tables, Code here has no NOCASE collation and no uniqueness. The
            // later IX_Offcuts_Code_ColorCode index is only for lookups, so many rows may share a
            // code and color.
            migrationBuilder.CreateTable(
                name: "Offcuts",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Kind = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    SystemCode = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    Code = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false),
                    ColorCode = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    LengthMm = table.Column<decimal>(type: "TEXT", nullable: false),
                    SourceOrderNumber = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    Note = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    CreatedAtUtc = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Offcuts has no foreign keys, so SourceOrderNumber and the codes match other
                    // tables only by value and are never checked against Orders or the catalogs.
                    // Deleting an order leaves offcut rows unchanged.
                    table.PrimaryKey("PK_Offcuts", x => x.Id);
                });

            // ProfileSystems keeps its limits and settings as required decimals stored as TEXT,
            // joint and rounding choices as text of up to 32 characters, and flags as INTEGER.
            // StockBarLengths is required text whose database default is the literal text 6000.
            // SQLite fills that default in only when an INSERT leaves the column out.
            migrationBuilder.CreateTable(
                name: "ProfileSystems",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Code = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false, collation: "NOCASE"),
                    Name = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Manufacturer = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    Material = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    Kind = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    WeldAllowancePerEndMm = table.Column<decimal>(type: "TEXT", nullable: false),
                    SawKerfMm = table.Column<decimal>(type: "TEXT", nullable: false),
                    StockBarLengths = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false, defaultValue: "6000"),
                    BarEndTrimMm = table.Column<decimal>(type: "TEXT", nullable: false),
                    MinReusableOffcutMm = table.Column<decimal>(type: "TEXT", nullable: false),
                    MinFieldSizeMm = table.Column<decimal>(type: "TEXT", nullable: false),
                    MinSashWidthMm = table.Column<decimal>(type: "TEXT", nullable: false),
                    MinSashHeightMm = table.Column<decimal>(type: "TEXT", nullable: false),
                    MaxSashWidthMm = table.Column<decimal>(type: "TEXT", nullable: false),
                    MaxSashHeightMm = table.Column<decimal>(type: "TEXT", nullable: false),
                    MaxDoorLeafWidthMm = table.Column<decimal>(type: "TEXT", nullable: false),
                    MaxDoorLeafHeightMm = table.Column<decimal>(type: "TEXT", nullable: false),
                    MaxSlidingSashWidthMm = table.Column<decimal>(type: "TEXT", nullable: false),
                    MaxSlidingSashHeightMm = table.Column<decimal>(type: "TEXT", nullable: false),
                    MinShapedSashSideMm = table.Column<decimal>(type: "TEXT", nullable: false),
                    MaxShapedSashSlopeDeg = table.Column<decimal>(type: "TEXT", nullable: false),
                    ShapedSashLimitsVerified = table.Column<bool>(type: "INTEGER", nullable: false),
                    MullionJoint = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    ThresholdJoint = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    BeadJoint = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    GlassRounding = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    ShapedGlassVerified = table.Column<bool>(type: "INTEGER", nullable: false),
                    DoorHingeCount = table.Column<int>(type: "INTEGER", nullable: false),
                    SashHandleHeightPercent = table.Column<decimal>(type: "TEXT", nullable: false),
                    DoorHandleHeightMm = table.Column<decimal>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Profiles, Hardware, GlazingRules and ProfileRules all point at this key. The
                    // first two restrict deletion and the last two cascade. Removing a system
                    // therefore fails while it has any profile or hardware row; otherwise its
                    // glazing and profile rules go with it.
                    table.PrimaryKey("PK_ProfileSystems", x => x.Id);
                });

            // Reinforcements follow the catalog layout: a NOCASE Code made unique by
            // IX_Reinforcements_Code, a PriceAmount and 3-character PriceCurrency pair, and a
            // StockBarLengths column with the same 6000 text default as ProfileSystems.
            migrationBuilder.CreateTable(
                name: "Reinforcements",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Code = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false, collation: "NOCASE"),
                    Name = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    ThicknessMm = table.Column<decimal>(type: "TEXT", nullable: false),
                    WeightKgPerM = table.Column<decimal>(type: "TEXT", nullable: false),
                    PriceUnit = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    EndDeductionMm = table.Column<decimal>(type: "TEXT", nullable: false),
                    StockBarLengths = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false, defaultValue: "6000"),
                    IsArchived = table.Column<bool>(type: "INTEGER", nullable: false),
                    PriceAmount = table.Column<decimal>(type: "TEXT", nullable: false),
                    PriceCurrency = table.Column<string>(type: "TEXT", maxLength: 3, nullable: false)
                },
                constraints: table =>
                {
                    // Profiles may point here through a nullable ReinforcementId with a
                    // restricting key, so a reinforcement used by any profile cannot be deleted.
                    table.PrimaryKey("PK_Reinforcements", x => x.Id);
                });

            // Orders is created after Customers because its CustomerId foreign key points there.
            // Besides the live pricing inputs it has IsPriceFrozen, PriceFrozenAtUtc and Frozen*
            // columns matching the VatEnabled, VatRatePercent and VatMode columns of
            // CompanySettings. AdvancePercent is nullable, while MarkupPercent, DiscountValue and
            // TotalAmount are required decimals. Date is a DateOnly stored as TEXT.
            migrationBuilder.CreateTable(
                name: "Orders",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Number = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    Date = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    CustomerId = table.Column<int>(type: "INTEGER", nullable: false),
                    Status = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    Currency = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    Note = table.Column<string>(type: "TEXT", nullable: true),
                    QuoteTerms = table.Column<string>(type: "TEXT", nullable: true),
                    MarkupPercent = table.Column<decimal>(type: "TEXT", nullable: false),
                    AdvancePercent = table.Column<decimal>(type: "TEXT", nullable: true),
                    PaymentCounter = table.Column<int>(type: "INTEGER", nullable: false),
                    DiscountKind = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    DiscountValue = table.Column<decimal>(type: "TEXT", nullable: false),
                    IsPriceFrozen = table.Column<bool>(type: "INTEGER", nullable: false),
                    PriceFrozenAtUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    CompletedAtUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    CancelledAtUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    FrozenVatEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    FrozenVatRatePercent = table.Column<decimal>(type: "TEXT", nullable: false),
                    FrozenLineTotals = table.Column<bool>(type: "INTEGER", nullable: false),
                    FrozenVatMode = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    TotalAmount = table.Column<decimal>(type: "TEXT", nullable: false),
                    CreatedAtUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAtUtc = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Number, not Id, is what IX_Orders_Number makes unique later. Number uses the
                    // default binary collation, so two numbers that differ only in letter case do
                    // not collide.
                    table.PrimaryKey("PK_Orders", x => x.Id);
                    // CustomerId is required. Restrict means a customer delete fails while any
                    // order still references it, so orders are never removed through customer
                    // deletion.
                    table.ForeignKey(
                        name: "FK_Orders_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // A Hardware row either belongs to one profile system or, with a null ProfileSystemId,
            // to none. IsDefault works with two filtered unique indexes created later. One allows
            // a single default per kind within each system; the other allows a single default per
            // kind among rows with no system.
            migrationBuilder.CreateTable(
                name: "Hardware",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ProfileSystemId = table.Column<int>(type: "INTEGER", nullable: true),
                    Code = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false, collation: "NOCASE"),
                    Name = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Kind = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    Unit = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    IsArchived = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsDefault = table.Column<bool>(type: "INTEGER", nullable: false),
                    PriceAmount = table.Column<decimal>(type: "TEXT", nullable: false),
                    PriceCurrency = table.Column<string>(type: "TEXT", maxLength: 3, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Hardware", x => x.Id);
                    // Restrict keeps a profile system from being deleted while any hardware row
                    // points at it. A null ProfileSystemId is not checked against ProfileSystems.
                    table.ForeignKey(
                        name: "FK_Hardware_ProfileSystems_ProfileSystemId",
                        column: x => x.ProfileSystemId,
                        principalTable: "ProfileSystems",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // A profile must belong to a system and may reference one reinforcement. Through
            // IX_Profiles_ProfileSystemId_Code and NOCASE, Code is unique only within its system,
            // so two systems may reuse the same code. IsDefault feeds the filtered index that
            // allows one default per role in each system.
            migrationBuilder.CreateTable(
                name: "Profiles",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ProfileSystemId = table.Column<int>(type: "INTEGER", nullable: false),
                    Code = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false, collation: "NOCASE"),
                    Name = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Role = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    FaceWidthMm = table.Column<decimal>(type: "TEXT", nullable: false),
                    DepthMm = table.Column<decimal>(type: "TEXT", nullable: false),
                    WeightKgPerM = table.Column<decimal>(type: "TEXT", nullable: false),
                    TrackCount = table.Column<int>(type: "INTEGER", nullable: true),
                    PriceUnit = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    ReinforcementId = table.Column<int>(type: "INTEGER", nullable: true),
                    IsArchived = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsDefault = table.Column<bool>(type: "INTEGER", nullable: false),
                    PriceAmount = table.Column<decimal>(type: "TEXT", nullable: false),
                    PriceCurrency = table.Column<string>(type: "TEXT", maxLength: 3, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Profiles", x => x.Id);
                    // The system key is required and uses Restrict, so a system cannot be deleted
                    // while it still has profiles, even though its rules would cascade.
                    table.ForeignKey(
                        name: "FK_Profiles_ProfileSystems_ProfileSystemId",
                        column: x => x.ProfileSystemId,
                        principalTable: "ProfileSystems",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // The reinforcement key is nullable and uses Restrict. A profile with a null
                    // ReinforcementId is not checked against Reinforcements.
                    table.ForeignKey(
                        name: "FK_Profiles_Reinforcements_ReinforcementId",
                        column: x => x.ReinforcementId,
                        principalTable: "Reinforcements",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // CuttingRunOrders is a pure link table between runs and orders and has no Id of its
            // own.
            migrationBuilder.CreateTable(
                name: "CuttingRunOrders",
                columns: table => new
                {
                    CuttingRunId = table.Column<int>(type: "INTEGER", nullable: false),
                    OrderId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key allows each run and order pair once, so a run may list
                    // many orders and an order may appear in many runs. Because the key leads with
                    // CuttingRunId, a separate OrderId index is added later for lookups by order.
                    table.PrimaryKey("PK_CuttingRunOrders", x => new { x.CuttingRunId, x.OrderId });
                    // Cascade: deleting a run deletes its link rows but leaves the orders in
                    // place.
                    table.ForeignKey(
                        name: "FK_CuttingRunOrders_CuttingRuns_CuttingRunId",
                        column: x => x.CuttingRunId,
                        principalTable: "CuttingRuns",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade: deleting an order removes it from every run it was linked to. The
                    // run rows remain, and so does their OrderNumbers text.
                    table.ForeignKey(
                        name: "FK_CuttingRunOrders_Orders_OrderId",
                        column: x => x.OrderId,
                        principalTable: "Orders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // OrderItems hold lines of an order with Position, Quantity, a required
            // ConstructionJson text and width and height decimals. UnitMaterialPrice,
            // UnitLabourPrice and FixedUnitPrice are nullable decimals beside the IsPriceComplete
            // flag, and Thumbnail is an optional BLOB. Position has no unique index, so the
            // database does not stop two items of one order from sharing it.
            migrationBuilder.CreateTable(
                name: "OrderItems",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    OrderId = table.Column<int>(type: "INTEGER", nullable: false),
                    Position = table.Column<int>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Note = table.Column<string>(type: "TEXT", nullable: true),
                    Quantity = table.Column<int>(type: "INTEGER", nullable: false),
                    ConstructionJson = table.Column<string>(type: "TEXT", nullable: false),
                    WidthMm = table.Column<decimal>(type: "TEXT", nullable: false),
                    HeightMm = table.Column<decimal>(type: "TEXT", nullable: false),
                    UnitMaterialPrice = table.Column<decimal>(type: "TEXT", nullable: true),
                    UnitLabourPrice = table.Column<decimal>(type: "TEXT", nullable: true),
                    IsPriceComplete = table.Column<bool>(type: "INTEGER", nullable: false),
                    FixedUnitPrice = table.Column<decimal>(type: "TEXT", nullable: true),
                    Thumbnail = table.Column<byte[]>(type: "BLOB", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OrderItems", x => x.Id);
                    // Cascade: deleting an order deletes its items, and that in turn cascades to
                    // any OrderExtras that point at those items.
                    table.ForeignKey(
                        name: "FK_OrderItems_Orders_OrderId",
                        column: x => x.OrderId,
                        principalTable: "Orders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // OrderPayments record a per-order Number, an Amount in its own Currency, an optional
            // Rate and a required OrderAmount decimal. IsAdvance is a flag. PrintedAtUtc,
            // VoidedOn, VoidedAtUtc and VoidReason are nullable.
            migrationBuilder.CreateTable(
                name: "OrderPayments",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    OrderId = table.Column<int>(type: "INTEGER", nullable: false),
                    Number = table.Column<int>(type: "INTEGER", nullable: false),
                    Date = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    Amount = table.Column<decimal>(type: "TEXT", nullable: false),
                    Currency = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    Rate = table.Column<decimal>(type: "TEXT", nullable: true),
                    OrderAmount = table.Column<decimal>(type: "TEXT", nullable: false),
                    Method = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    IsAdvance = table.Column<bool>(type: "INTEGER", nullable: false),
                    Note = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    PrintedAtUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    VoidedOn = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    VoidedAtUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    VoidReason = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    CreatedAtUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAtUtc = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Number is unique only together with OrderId, through
                    // IX_OrderPayments_OrderId_Number. For example, payment 1 may exist on order 5
                    // and on order 6, but a second payment 1 on order 5 is rejected.
                    table.PrimaryKey("PK_OrderPayments", x => x.Id);
                    // Unlike items, snapshots and extras, this key uses Restrict. An order with
                    // any payment row cannot be deleted, so its cascading children also stay until
                    // the payments are removed first.
                    table.ForeignKey(
                        name: "FK_OrderPayments_Orders_OrderId",
                        column: x => x.OrderId,
                        principalTable: "Orders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // OrderSnapshots keep a required Json body with an Origin text of up to 32 characters
            // and a required TakenAtUtc time.
            migrationBuilder.CreateTable(
                name: "OrderSnapshots",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    OrderId = table.Column<int>(type: "INTEGER", nullable: false),
                    Json = table.Column<string>(type: "TEXT", nullable: false),
                    Origin = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    TakenAtUtc = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The unique IX_OrderSnapshots_OrderId index created later allows each order
                    // at most one snapshot row, so a second insert for the same order fails.
                    table.PrimaryKey("PK_OrderSnapshots", x => x.Id);
                    // Cascade: the snapshot is removed together with its order.
                    table.ForeignKey(
                        name: "FK_OrderSnapshots_Orders_OrderId",
                        column: x => x.OrderId,
                        principalTable: "Orders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // GlazingRules tie a profile system to a FromMm and ToMm decimal range, with an
            // optional bead profile and optional inner and outer gasket rows from Hardware. No
            // constraint compares FromMm with ToMm or prevents two ranges of one system from
            // overlapping.
            migrationBuilder.CreateTable(
                name: "GlazingRules",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ProfileSystemId = table.Column<int>(type: "INTEGER", nullable: false),
                    FromMm = table.Column<decimal>(type: "TEXT", nullable: false),
                    ToMm = table.Column<decimal>(type: "TEXT", nullable: false),
                    BeadProfileId = table.Column<int>(type: "INTEGER", nullable: true),
                    InnerGasketId = table.Column<int>(type: "INTEGER", nullable: true),
                    OuterGasketId = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_GlazingRules", x => x.Id);
                    // Restrict applies to both gasket keys, so a Hardware row used as inner or
                    // outer gasket by any rule cannot be deleted.
                    table.ForeignKey(
                        name: "FK_GlazingRules_Hardware_InnerGasketId",
                        column: x => x.InnerGasketId,
                        principalTable: "Hardware",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Both gasket keys may name the same Hardware row, because no constraint keeps
                    // them apart.
                    table.ForeignKey(
                        name: "FK_GlazingRules_Hardware_OuterGasketId",
                        column: x => x.OuterGasketId,
                        principalTable: "Hardware",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Cascade: deleting the profile system deletes its glazing rules. That delete
                    // is still blocked by the Restrict keys from Profiles and Hardware while those
                    // tables hold rows for the system.
                    table.ForeignKey(
                        name: "FK_GlazingRules_ProfileSystems_ProfileSystemId",
                        column: x => x.ProfileSystemId,
                        principalTable: "ProfileSystems",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Restrict: a profile used as a bead by any rule cannot be deleted. No
                    // constraint requires the bead profile to belong to the same system as the
                    // rule.
                    table.ForeignKey(
                        name: "FK_GlazingRules_Profiles_BeadProfileId",
                        column: x => x.BeadProfileId,
                        principalTable: "Profiles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // ProfileColorPrices gives a profile a price for one color as a PriceAmount and
            // 3-character PriceCurrency pair.
            migrationBuilder.CreateTable(
                name: "ProfileColorPrices",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ProfileId = table.Column<int>(type: "INTEGER", nullable: false),
                    ColorId = table.Column<int>(type: "INTEGER", nullable: false),
                    PriceAmount = table.Column<decimal>(type: "TEXT", nullable: false),
                    PriceCurrency = table.Column<string>(type: "TEXT", maxLength: 3, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ProfileColorPrices", x => x.Id);
                    // Restrict: a color cannot be deleted while any profile has a price for it.
                    table.ForeignKey(
                        name: "FK_ProfileColorPrices_Colors_ColorId",
                        column: x => x.ColorId,
                        principalTable: "Colors",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Cascade: deleting a profile deletes its color prices.
                    // IX_ProfileColorPrices_ProfileId_ColorId later makes each profile and color
                    // pair unique.
                    table.ForeignKey(
                        name: "FK_ProfileColorPrices_Profiles_ProfileId",
                        column: x => x.ProfileId,
                        principalTable: "Profiles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // ProfileRules attach a Kind, a ValueMm decimal, an optional Note and an IsVerified
            // flag to a profile system, and may name a frame profile and a target profile.
            migrationBuilder.CreateTable(
                name: "ProfileRules",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ProfileSystemId = table.Column<int>(type: "INTEGER", nullable: false),
                    Kind = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    FrameProfileId = table.Column<int>(type: "INTEGER", nullable: true),
                    TargetProfileId = table.Column<int>(type: "INTEGER", nullable: true),
                    ValueMm = table.Column<decimal>(type: "TEXT", nullable: false),
                    Note = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    IsVerified = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ProfileRules", x => x.Id);
                    // Cascade: rules are deleted with their profile system.
                    table.ForeignKey(
                        name: "FK_ProfileRules_ProfileSystems_ProfileSystemId",
                        column: x => x.ProfileSystemId,
                        principalTable: "ProfileSystems",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Restrict applies to both profile keys, so a profile named as frame or target
                    // by any rule cannot be deleted.
                    table.ForeignKey(
                        name: "FK_ProfileRules_Profiles_FrameProfileId",
                        column: x => x.FrameProfileId,
                        principalTable: "Profiles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // No constraint requires the frame or target profile to belong to the rule's
                    // own system.
                    table.ForeignKey(
                        name: "FK_ProfileRules_Profiles_TargetProfileId",
                        column: x => x.TargetProfileId,
                        principalTable: "Profiles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // An OrderExtras line can hang off a whole order through OrderId, off one item through
            // OrderItemId, or both. Both keys are nullable, and no constraint requires either.
            // Each line holds its own Code, Name, Unit and QuantityRule text, nullable Quantity,
            // UnitPrice and UnitCost decimals beside the IsQuantityManual and IsPriceManual flags,
            // and nullable AutoQuantity and CatalogPrice.
            migrationBuilder.CreateTable(
                name: "OrderExtras",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    OrderId = table.Column<int>(type: "INTEGER", nullable: true),
                    OrderItemId = table.Column<int>(type: "INTEGER", nullable: true),
                    Position = table.Column<int>(type: "INTEGER", nullable: false),
                    Code = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    Name = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Unit = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    QuantityRule = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    Quantity = table.Column<decimal>(type: "TEXT", nullable: true),
                    IsQuantityManual = table.Column<bool>(type: "INTEGER", nullable: false),
                    UnitPrice = table.Column<decimal>(type: "TEXT", nullable: true),
                    IsPriceManual = table.Column<bool>(type: "INTEGER", nullable: false),
                    UnitCost = table.Column<decimal>(type: "TEXT", nullable: true),
                    AppliesMarkup = table.Column<bool>(type: "INTEGER", nullable: false),
                    AutoQuantity = table.Column<decimal>(type: "TEXT", nullable: true),
                    CatalogPrice = table.Column<decimal>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OrderExtras", x => x.Id);
                    // Cascade: an extra linked to an item is deleted with that item, including
                    // when the item goes because its order was deleted.
                    table.ForeignKey(
                        name: "FK_OrderExtras_OrderItems_OrderItemId",
                        column: x => x.OrderItemId,
                        principalTable: "OrderItems",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade: an extra linked directly to an order is deleted with it. An extra
                    // with neither key set is never removed by either cascade.
                    table.ForeignKey(
                        name: "FK_OrderExtras_Orders_OrderId",
                        column: x => x.OrderId,
                        principalTable: "Orders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Because Code uses NOCASE, this index is unique without regard to case: inserting ab1
            // after AB1 is rejected. NOCASE folds only ASCII letters, so other letters still
            // compare by exact value.
            migrationBuilder.CreateIndex(
                name: "IX_Colors_Code",
                table: "Colors",
                column: "Code",
                unique: true);

            // Allows one rate per currency, compared with binary collation.
            migrationBuilder.CreateIndex(
                name: "IX_CurrencyRates_Currency",
                table: "CurrencyRates",
                column: "Currency",
                unique: true);

            // Serves lookups by OrderId, which the composite primary key cannot serve because it
            // starts with CuttingRunId.
            migrationBuilder.CreateIndex(
                name: "IX_CuttingRunOrders_OrderId",
                table: "CuttingRunOrders",
                column: "OrderId");

            // Extras codes are unique regardless of ASCII letter case.
            migrationBuilder.CreateIndex(
                name: "IX_Extras_Code",
                table: "Extras",
                column: "Code",
                unique: true);

            // Glass codes are unique regardless of ASCII letter case.
            migrationBuilder.CreateIndex(
                name: "IX_Glass_Code",
                table: "Glass",
                column: "Code",
                unique: true);

            // This index and the next two are plain indexes on the GlazingRules foreign key
            // columns. They spare a full table scan when SQLite checks references as a bead
            // profile or gasket row is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_GlazingRules_BeadProfileId",
                table: "GlazingRules",
                column: "BeadProfileId");

            migrationBuilder.CreateIndex(
                name: "IX_GlazingRules_InnerGasketId",
                table: "GlazingRules",
                column: "InnerGasketId");

            migrationBuilder.CreateIndex(
                name: "IX_GlazingRules_OuterGasketId",
                table: "GlazingRules",
                column: "OuterGasketId");

            // This index is not unique, so several rules may share a system and FromMm. Its
            // leading ProfileSystemId column also serves the cascading key to ProfileSystems.
            migrationBuilder.CreateIndex(
                name: "IX_GlazingRules_ProfileSystemId_FromMm",
                table: "GlazingRules",
                columns: new[] { "ProfileSystemId", "FromMm" });

            // Hardware codes are unique across all systems, unlike profile codes, which are unique
            // only within a system.
            migrationBuilder.CreateIndex(
                name: "IX_Hardware_Code",
                table: "Hardware",
                column: "Code",
                unique: true);

            // Filtered unique index: among rows with IsDefault = 1, each ProfileSystemId and Kind
            // pair may appear once. SQLite treats NULLs in a unique index as distinct, so rows
            // with no system are not limited here. For example, two default rows of one kind with
            // null ProfileSystemId both pass this index.
            migrationBuilder.CreateIndex(
                name: "IX_Hardware_SystemDefault",
                table: "Hardware",
                columns: new[] { "ProfileSystemId", "Kind" },
                unique: true,
                filter: "\"IsDefault\" = 1");

            // Covers the gap left by the previous index: among default rows with a null
            // ProfileSystemId, each Kind may appear once, so a second no-system default of a kind
            // is rejected. Rows with IsDefault = 0 fall outside both filters and are not limited
            // by either index.
            migrationBuilder.CreateIndex(
                name: "IX_Hardware_UniversalDefault",
                table: "Hardware",
                column: "Kind",
                unique: true,
                filter: "\"IsDefault\" = 1 AND \"ProfileSystemId\" IS NULL");

            // Lookup index only. Many offcuts may share a code and color, and ColorCode may be
            // null.
            migrationBuilder.CreateIndex(
                name: "IX_Offcuts_Code_ColorCode",
                table: "Offcuts",
                columns: new[] { "Code", "ColorCode" });

            // Indexes extras attached to an order, for lookups and for the cascade from Orders.
            migrationBuilder.CreateIndex(
                name: "IX_OrderExtras_OrderId",
                table: "OrderExtras",
                column: "OrderId");

            // Indexes extras attached to an item, for lookups and for the cascade from OrderItems.
            migrationBuilder.CreateIndex(
                name: "IX_OrderExtras_OrderItemId",
                table: "OrderExtras",
                column: "OrderItemId");

            // Lets the items of one order be found without scanning the table. The index is not
            // unique.
            migrationBuilder.CreateIndex(
                name: "IX_OrderItems_OrderId",
                table: "OrderItems",
                column: "OrderId");

            // The pair is unique, and its leading OrderId column also serves the foreign key to
            // Orders, so no separate OrderId index exists for payments.
            migrationBuilder.CreateIndex(
                name: "IX_OrderPayments_OrderId_Number",
                table: "OrderPayments",
                columns: new[] { "OrderId", "Number" },
                unique: true);

            // Indexes the customer key, which serves finding a customer's orders and the Restrict
            // check when a customer is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_Orders_CustomerId",
                table: "Orders",
                column: "CustomerId");

            // Order numbers are unique across all orders.
            migrationBuilder.CreateIndex(
                name: "IX_Orders_Number",
                table: "Orders",
                column: "Number",
                unique: true);

            // Unique on OrderId alone, so an order has zero or one snapshot.
            migrationBuilder.CreateIndex(
                name: "IX_OrderSnapshots_OrderId",
                table: "OrderSnapshots",
                column: "OrderId",
                unique: true);

            // ColorId needs its own index because the unique pair below starts with ProfileId.
            migrationBuilder.CreateIndex(
                name: "IX_ProfileColorPrices_ColorId",
                table: "ProfileColorPrices",
                column: "ColorId");

            // Each profile may have one price row per color.
            migrationBuilder.CreateIndex(
                name: "IX_ProfileColorPrices_ProfileId_ColorId",
                table: "ProfileColorPrices",
                columns: new[] { "ProfileId", "ColorId" },
                unique: true);

            // Indexes the frame profile key, which is not the leading column of the unique rule
            // index.
            migrationBuilder.CreateIndex(
                name: "IX_ProfileRules_FrameProfileId",
                table: "ProfileRules",
                column: "FrameProfileId");

            // Unique across system, kind, frame profile and target profile. The two profile
            // columns are nullable, and SQLite treats NULLs as distinct here, so two rules with
            // the same system and kind and a null frame profile are not rejected. Only
            // combinations with all four values set can collide. Kind uses binary collation, so
            // kinds that differ in case stay distinct.
            migrationBuilder.CreateIndex(
                name: "IX_ProfileRules_ProfileSystemId_Kind_FrameProfileId_TargetProfileId",
                table: "ProfileRules",
                columns: new[] { "ProfileSystemId", "Kind", "FrameProfileId", "TargetProfileId" },
                unique: true);

            // Indexes the target profile key, which leads no other index.
            migrationBuilder.CreateIndex(
                name: "IX_ProfileRules_TargetProfileId",
                table: "ProfileRules",
                column: "TargetProfileId");

            // A profile code is unique within its system only, ignoring ASCII case through NOCASE.
            // This index also serves the required ProfileSystemId foreign key.
            migrationBuilder.CreateIndex(
                name: "IX_Profiles_ProfileSystemId_Code",
                table: "Profiles",
                columns: new[] { "ProfileSystemId", "Code" },
                unique: true);

            // Filtered unique index: among profiles with IsDefault = 1, each system may have one
            // per Role. For example, a second default profile with the same role in system 3 is
            // rejected, while non-default profiles of that role are not limited.
            migrationBuilder.CreateIndex(
                name: "IX_Profiles_ProfileSystemId_Role",
                table: "Profiles",
                columns: new[] { "ProfileSystemId", "Role" },
                unique: true,
                filter: "\"IsDefault\" = 1");

            // Indexes the nullable reinforcement key, for lookups and the Restrict check when a
            // reinforcement is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_Profiles_ReinforcementId",
                table: "Profiles",
                column: "ReinforcementId");

            // Profile system codes are unique regardless of ASCII letter case.
            migrationBuilder.CreateIndex(
                name: "IX_ProfileSystems_Code",
                table: "ProfileSystems",
                column: "Code",
                unique: true);

            // Reinforcement codes are unique regardless of ASCII letter case.
            migrationBuilder.CreateIndex(
                name: "IX_Reinforcements_Code",
                table: "Reinforcements",
                column: "Code",
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down removes every table that Up created, dropping each referencing table before any
            // table it references. CompanySettings and CurrencyRates take part in no foreign key,
            // so they can go first.
            migrationBuilder.DropTable(
                name: "CompanySettings");

            migrationBuilder.DropTable(
                name: "CurrencyRates");

            // The link table goes before CuttingRuns and Orders, both of which it references.
            migrationBuilder.DropTable(
                name: "CuttingRunOrders");

            migrationBuilder.DropTable(
                name: "Extras");

            migrationBuilder.DropTable(
                name: "Glass");

            // GlazingRules goes before Hardware, Profiles and ProfileSystems, which its keys point
            // at.
            migrationBuilder.DropTable(
                name: "GlazingRules");

            migrationBuilder.DropTable(
                name: "Offcuts");

            // OrderExtras goes before OrderItems and Orders.
            migrationBuilder.DropTable(
                name: "OrderExtras");

            // Payments, snapshots, color prices and profile rules are dropped before the Orders,
            // Colors, Profiles and ProfileSystems tables they point at.
            migrationBuilder.DropTable(
                name: "OrderPayments");

            migrationBuilder.DropTable(
                name: "OrderSnapshots");

            migrationBuilder.DropTable(
                name: "ProfileColorPrices");

            migrationBuilder.DropTable(
                name: "ProfileRules");

            // CuttingRuns can go once its link rows are gone.
            migrationBuilder.DropTable(
                name: "CuttingRuns");

            // Hardware references only ProfileSystems, which is dropped later.
            migrationBuilder.DropTable(
                name: "Hardware");

            // OrderItems goes after its extras and before Orders.
            migrationBuilder.DropTable(
                name: "OrderItems");

            migrationBuilder.DropTable(
                name: "Colors");

            // Profiles goes after every table that references it and before ProfileSystems and
            // Reinforcements.
            migrationBuilder.DropTable(
                name: "Profiles");

            // Orders goes after its items, payments, snapshots, extras and run links, and before
            // Customers.
            migrationBuilder.DropTable(
                name: "Orders");

            migrationBuilder.DropTable(
                name: "ProfileSystems");

            migrationBuilder.DropTable(
                name: "Reinforcements");

            // Customers is dropped last, once no orders remain. SQLite removes each table's
            // indexes along with the table.
            migrationBuilder.DropTable(
                name: "Customers");
        }
    }
}
