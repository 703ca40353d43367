/*
 * Fills an empty context with a demo catalog: two profile systems (PVC and aluminium) with their
 * profiles, reinforcements and deduction rules, plus glass, hardware, extras, colors, one
 * per-profile color price, currency rates and offcuts. Seed saves twice. The first save stores the
 * systems and the profiles attached to them, so ids exist; the second stores the rules built from
 * those ids along with everything else. The helper factories add each new profile to its system's
 * Profiles collection, so adding a system to the context also brings in its profiles.
 */
using RalraRa.Core.Catalog;
using RalraRa.Core.Cutting;
using RalraRa.Core.Pricing;

namespace RalraRa.Data;

/// <summary>
/// Sample catalog and price data so the application is usable on first
/// launch. Price levels here are illustrative.
/// </summary>
public static class DemoDataSeeder
{
    /// <summary>
    /// nowUtc stamps the currency rates and offcuts. Nothing here checks for existing rows, so each
    /// call adds another full set of records.
    /// </summary>
    public static void Seed(RalraRaDbContext db, DateTime nowUtc)
    {
        // Reinforcements are priced per kilogram. Frame, sash and mullion all share this one
        // instance, so they share one row.
        Reinforcement frameReinforcement = new()
        {
            Code = "R-PVC-35", Name = "ფოლადის არმირება 35x28x1.5", ThicknessMm = 1.5m,
            WeightKgPerM = 1.35m, Price = Gel(4.20m), PriceUnit = PriceUnit.PerKg,
            EndDeductionMm = 15,
        };
        Reinforcement narrowReinforcement = new()
        {
            Code = "R-PVC-20", Name = "ფოლადის არმირება U 20x26x1.2", ThicknessMm = 1.2m,
            WeightKgPerM = 0.90m, Price = Gel(4.20m), PriceUnit = PriceUnit.PerKg,
            EndDeductionMm = 15,
        };
        db.Reinforcements.AddRange(frameReinforcement, narrowReinforcement);

        ProfileSystem pvc = new()
        {
            Code = "DEMO-PVC70", Name = "დემო PVC 70", Material = Material.Pvc,
            Manufacturer = "დემო", WeldAllowancePerEndMm = 3,
        };
        // PvcProfile's arguments, in order after the name and role: face width in mm, weight in kg
        // per metre, GEL price per metre, and the reinforcement.
        Profile frame = PvcProfile(pvc, "P70-F", "ჩარჩო 70", ProfileRole.Frame, 66m, 1.25m, 14.50m, frameReinforcement);
        Profile sash = PvcProfile(pvc, "P70-S", "ფრთა 70", ProfileRole.Sash, 77m, 1.35m, 16.20m, frameReinforcement);
        Profile mullion = PvcProfile(pvc, "P70-M", "იმპოსტი 70", ProfileRole.Mullion, 84m, 1.45m, 17.80m, frameReinforcement);
        // The bead takes no reinforcement, and the helper gives it a depth of 20 mm instead of 70.
        Profile bead = PvcProfile(pvc, "P70-B24", "შტაპიკი 24", ProfileRole.Bead, 24m, 0.25m, 2.40m, null);
        Profile stulp = PvcProfile(pvc, "P70-ST", "შტულპი 70", ProfileRole.Stulp, 64m, 0.95m, 12.50m, narrowReinforcement);
        // The return value is discarded, but the threshold is already in pvc.Profiles and is saved
        // with it. No rule below refers to it.
        PvcProfile(pvc, "P70-T", "კარის ზღურბლი", ProfileRole.Threshold, 66m, 0.60m, 9.00m, narrowReinforcement);
        db.ProfileSystems.Add(pvc);

        // Only this system sets StockBarLengths, as a semicolon-separated string. Its weld
        // allowance is 0, against 3 for PVC.
        ProfileSystem aluminium = new()
        {
            Code = "DEMO-ALU60", StockBarLengths = "6000; 6500", Name = "დემო ალუმინი 60", Material = Material.Aluminium,
            Manufacturer = "დემო", WeldAllowancePerEndMm = 0,
        };
        // Every aluminium profile gets the same USD price, charged per kilogram rather than per
        // metre, and no reinforcement.
        Profile aluFrame = AluProfile(aluminium, "A60-F", "ჩარჩო 60", ProfileRole.Frame, 52.0m, 1.10m);
        Profile aluSash = AluProfile(aluminium, "A60-S", "ფრთა 60", ProfileRole.Sash, 68.0m, 1.25m);
        Profile aluMullion = AluProfile(aluminium, "A60-M", "იმპოსტი 60", ProfileRole.Mullion, 80.0m, 1.40m);
        Profile aluBead = AluProfile(aluminium, "A60-B20", "შტაპიკი 20", ProfileRole.Bead, 20.0m, 0.18m);
        Profile aluStulp = AluProfile(aluminium, "A60-ST", "შტულპი 60", ProfileRole.Stulp, 50.0m, 0.85m);
        AluProfile(aluminium, "A60-T", "კარის ზღურბლი 40", ProfileRole.Threshold, 40.0m, 0.80m);
        db.ProfileSystems.Add(aluminium);
        // Profiles are saved before their rules: a rule refers to the ids
        // that the save assigns.
        db.SaveChanges();

        // PVC rules cover frame and sash alike. Aluminium has glass and bead deductions only for
        // the sash, with none for aluFrame. A null target stores a null TargetProfileId.
        db.ProfileRules.AddRange(
            Rule(pvc, ProfileRuleKind.MullionDeduction, frame, mullion, 4),
            Rule(pvc, ProfileRuleKind.MullionDeduction, sash, mullion, 4),
            Rule(pvc, ProfileRuleKind.SashOverlap, frame, sash, 8),
            Rule(pvc, ProfileRuleKind.GlassDeduction, frame, null, 5),
            Rule(pvc, ProfileRuleKind.GlassDeduction, sash, null, 5),
            Rule(pvc, ProfileRuleKind.BeadDeduction, frame, bead, 1m),
            Rule(pvc, ProfileRuleKind.BeadDeduction, sash, bead, 1m),

            Rule(aluminium, ProfileRuleKind.MullionDeduction, aluFrame, aluMullion, 1),
            Rule(aluminium, ProfileRuleKind.MullionDeduction, aluSash, aluMullion, 1),
            Rule(aluminium, ProfileRuleKind.SashOverlap, aluFrame, aluSash, 7),
            Rule(aluminium, ProfileRuleKind.GlassDeduction, aluSash, null, 4),
            Rule(aluminium, ProfileRuleKind.BeadDeduction, aluSash, aluBead, 0.5m));

        // This runs after the first save, so sash and stulp carry saved ids. The second argument
        // is an empty collection in both calls.
        db.ProfileRules.AddRange(StulpDefaults.MissingRules([sash, stulp], []));
        db.ProfileRules.AddRange(StulpDefaults.MissingRules([aluSash, aluStulp], []));
        // Glass is priced per square metre in GEL. Each type carries a minimum billable area of
        // 0.3 m².
        db.Glass.AddRange(
            new Glass { Code = "G-4-16-4", Name = "ორკამერიანი მინაპაკეტი 4-16-4", Formula = "4-16-4", ThicknessMm = 24, PricePerM2 = Gel(45), MinBillableAreaM2 = 0.3m },
            new Glass { Code = "G-4-16-4-LE", Name = "ორკამერიანი მინაპაკეტი 4-16-4 Low-E", Formula = "4-16-4 Low-E", ThicknessMm = 24, PricePerM2 = Gel(62), MinBillableAreaM2 = 0.3m },
            new Glass { Code = "G-4-10-4-10-4", Name = "სამკამერიანი მინაპაკეტი 4-10-4-10-4", Formula = "4-10-4-10-4", ThicknessMm = 32, PricePerM2 = Gel(85), MinBillableAreaM2 = 0.3m });

        // Hardware prices are in EUR. Only the last set is tied to a profile system (aluminium);
        // the others leave ProfileSystem unset.
        db.Hardware.AddRange(
            new Hardware { Code = "HW-TT-SET", Name = "მობრუნება-გადმოხრის ფურნიტურის კომპლექტი", Kind = HardwareKind.TiltTurnSet, Unit = HardwareUnit.Set, Price = Eur(38m) },
            new Hardware { Code = "HW-T-SET", Name = "მობრუნების ფურნიტურის კომპლექტი", Kind = HardwareKind.TurnSet, Unit = HardwareUnit.Set, Price = Eur(26m) },
            new Hardware { Code = "HW-TILT-SET", Name = "გადმოხრის ფურნიტურის კომპლექტი", Kind = HardwareKind.TiltSet, Unit = HardwareUnit.Set, Price = Eur(22m) },
            new Hardware { Code = "HW-TOP-SET", Name = "აწევის ფურნიტურის კომპლექტი, გარეთ (მაკრატლებით)", Kind = HardwareKind.TopHungSet, Unit = HardwareUnit.Set, Price = Eur(24m) },
            new Hardware { Code = "HW-TOP-IN-SET", Name = "აწევის ფურნიტურის კომპლექტი, შიგნით", Kind = HardwareKind.TopHungInwardSet, Unit = HardwareUnit.Set, Price = Eur(22m) },
            new Hardware { Code = "HW-ST-SET", Name = "შტულპის ფურნიტურის კომპლექტი (პასიური ფრთა)", Kind = HardwareKind.StulpSet, Unit = HardwareUnit.Set, Price = Eur(18m) },
            new Hardware { Code = "HW-HANDLE", Name = "ფანჯრის სახელური", Kind = HardwareKind.Handle, Unit = HardwareUnit.Piece, Price = Eur(6m) },
            new Hardware { Code = "HW-HINGE", Name = "კარის ანჯამა", Kind = HardwareKind.Hinge, Unit = HardwareUnit.Piece, Price = Eur(3.50m) },
            new Hardware { Code = "HW-LOCK", Name = "კარის საკეტი", Kind = HardwareKind.Lock, Unit = HardwareUnit.Piece, Price = Eur(45m) },
            new Hardware { Code = "ALU-HW-TT", Name = "ალუმინის მობრუნება-გადმოხრის კომპლექტი", Kind = HardwareKind.TiltTurnSet, Unit = HardwareUnit.Set, Price = Eur(55m), ProfileSystem = aluminium });

        // Extras hold Cost and Price as plain decimals with no currency attached. DELIVERY sets no
        // QuantityRule, so it keeps that property's default.
        db.Extras.AddRange(
            new Extra { Code = "MONT", Name = "მონტაჟი", Unit = ExtraUnit.SquareMetre, QuantityRule = ExtraQuantityRule.Area, Cost = 20m, Price = 35m },
            new Extra { Code = "DEMONT", Name = "ძველის დემონტაჟი", Unit = ExtraUnit.Piece, QuantityRule = ExtraQuantityRule.PositionCount, Cost = 15m, Price = 30m },
            new Extra { Code = "SILL", Name = "ფანჯრის რაფა", Unit = ExtraUnit.Metre, QuantityRule = ExtraQuantityRule.Width, Cost = 18m, Price = 30m },
            new Extra { Code = "NET", Name = "მწერების ბადე", Unit = ExtraUnit.Piece, QuantityRule = ExtraQuantityRule.SashCount, Cost = 25m, Price = 45m },
            new Extra { Code = "DELIVERY", Name = "მიტანა", Unit = ExtraUnit.Fixed, Cost = 40m, Price = 60m });

        // White has a 0 surcharge; the laminated and anodised colors carry 25, 30 and 15 percent.
        Color white = new() { Code = "RAL 9016", Name = "თეთრი", Kind = ColorKind.White, SurchargePercent = 0, PreviewHex = "#F1F0EA" };
        Color goldenOak = new() { Code = "OAK-GOLDEN", Name = "ოქროსფერი მუხა", Kind = ColorKind.Laminated, SurchargePercent = 25, PreviewHex = "#A0672D" };
        Color anthracite = new() { Code = "RAL 7016", Name = "ანტრაციტისფერი", Kind = ColorKind.Laminated, SurchargePercent = 30, PreviewHex = "#383E42" };
        Color anodizedSilver = new() { Code = "ANOD-SILVER", Name = "ვერცხლისფერი ანოდირებული", Kind = ColorKind.Anodised, SurchargePercent = 15, PreviewHex = "#C0C0C0" };
        db.Colors.AddRange(white, goldenOak, anthracite, anodizedSilver);

        // Example: a specific color is priced individually for the frame
        // profile; other profiles keep the color surcharge.
        db.ProfileColorPrices.Add(new ProfileColorPrice
        {
            Profile = frame, Color = anthracite, Price = Gel(19.90m),
        });

        // Both rates share the seeding timestamp. GEL has no row here.
        db.CurrencyRates.AddRange(
            new CurrencyRate { Currency = Currency.USD, RateToGel = 2.70m, UpdatedAtUtc = nowUtc },
            new CurrencyRate { Currency = Currency.EUR, RateToGel = 2.95m, UpdatedAtUtc = nowUtc });

        // Registered offcuts available for reuse.
        db.Offcuts.AddRange(
            new Offcut { Kind = CutMaterialKind.Profile, SystemCode = "DEMO-PVC70", Code = "P70-F", ColorCode = "RAL 9016", LengthMm = 1850, CreatedAtUtc = nowUtc },
            new Offcut { Kind = CutMaterialKind.Profile, SystemCode = "DEMO-PVC70", Code = "P70-S", ColorCode = "RAL 9016", LengthMm = 1320, CreatedAtUtc = nowUtc },
            new Offcut { Kind = CutMaterialKind.Reinforcement, Code = "R-PVC-35", LengthMm = 2400, CreatedAtUtc = nowUtc });

        // Stores everything added since the first save: rules, glass, hardware, extras, colors,
        // the color price, rates and offcuts.
        db.SaveChanges();
    }

    /// <summary>
    /// Short helpers that wrap an amount in Money with a fixed currency.
    /// </summary>
    private static Money Gel(decimal amount) => new(amount, Currency.GEL);
    private static Money Eur(decimal amount) => new(amount, Currency.EUR);

    /// <summary>
    /// Sets depth to 20 mm for a bead and 70 mm otherwise, and prices per metre in GEL. It adds the
    /// profile to system.Profiles and returns it so callers can reference it in rules and prices.
    /// </summary>
    private static Profile PvcProfile(
        ProfileSystem system, string code, string name, ProfileRole role,
        decimal faceWidth, decimal weight, decimal pricePerMetre, Reinforcement? reinforcement)
    {
        Profile profile = new()
        {
            Code = code, Name = name, Role = role, FaceWidthMm = faceWidth,
            DepthMm = role == ProfileRole.Bead ? 20m : 70m,
            WeightKgPerM = weight, Price = Gel(pricePerMetre), PriceUnit = PriceUnit.PerMetre,
            Reinforcement = reinforcement,
        };
        system.Profiles.Add(profile);
        return profile;
    }

    /// <summary>
    /// Same pattern with depths of 18 mm for a bead and 60 mm otherwise. The price is fixed at 6.80
    /// USD per kg, and no reinforcement is set.
    /// </summary>
    private static Profile AluProfile(
        ProfileSystem system, string code, string name, ProfileRole role,
        decimal faceWidth, decimal weight)
    {
        Profile profile = new()
        {
            Code = code, Name = name, Role = role, FaceWidthMm = faceWidth,
            DepthMm = role == ProfileRole.Bead ? 18m : 60m,
            WeightKgPerM = weight, Price = new Money(6.80m, Currency.USD),
            PriceUnit = PriceUnit.PerKg,
        };
        system.Profiles.Add(profile);
        return profile;
    }

    /// <summary>
    /// Copies Id values rather than navigations, so the ids are read when the rule is built. Called
    /// before a save, they would still hold their unsaved defaults.
    /// </summary>
    private static ProfileRule Rule(ProfileSystem system, ProfileRuleKind kind, Profile frame, Profile? target, decimal value) => new()
    {
        ProfileSystemId = system.Id, Kind = kind, FrameProfileId = frame.Id, TargetProfileId = target?.Id, ValueMm = value,
    };
}
