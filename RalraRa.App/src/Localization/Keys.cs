/*
 * Maps the names that App code uses to resource keys of Strings.resx, plus a few literals and
 * format strings that are used as they stand. Many constants share one key, so several screens
 * show the same text. Editing that resource entry changes all of them, while pointing one constant
 * at a new key changes only that constant's users. Nested classes group keys by area and are
 * reached as Keys.Validation, Keys.Loc and so on. Being const, each value is copied into the code
 * that uses it at compile time, so an assembly reading a changed constant must be rebuilt to see
 * it.
 */
namespace RalraRa.App.Localization;

/// <summary>
/// Names of the interface texts (keys of Strings.resx in RalraRa.Localization) that the App reads
/// through Loc. A key that the resources already hold under another name points at that name.
/// </summary>
public static class Keys
{
    // ── Separators and literals that are not looked up ──
    public const string ListSeparator = ", ";
    public const string LineSeparator = "\n";
    public const string SentenceSeparator = "\n\n";
    public const string Dash = " — ";
    /// <summary>
    /// The pair wraps a status after a name with a leading space: "X" + ReleaseStatusOpen + "Y" +
    /// ReleaseStatusClose reads "X (Y)".
    /// </summary>
    public const string ReleaseStatusOpen = " (";
    public const string ReleaseStatusClose = ")";
    /// <summary>
    /// NoAmount is the bare dash, while Dash pads the same character with a space on each side for
    /// use between two texts.
    /// </summary>
    public const string NoAmount = "—";
    public const string Percent = "%";
    /// <summary>
    /// Each file suffix here carries its own leading dot, so it is appended straight to a name
    /// without adding one.
    /// </summary>
    public const string OrdReportFileExt = ".xlsx";
    public const string PdfFileCutting = "cutting";
    public const string ConstructorDialogNameSeparator = "x";
    /// <summary>
    /// Taken from Core's serializer, so the project file suffix follows the extension Core writes;
    /// Core's value must itself be a constant for this line to compile.
    /// </summary>
    public const string ConstructorDialogNameProjectSuffix = RalraRa.Core.Constructions.ConstructionSerializer.FileExtension;
    public const string ConstructorDialogNameDrawingSuffix = ".png";
    public const string ConstructorDialogNameDxfSuffix = ".dxf";
    /// <summary>
    /// Both forward to DateTimeFormats, so Keys and the screens read one definition of each
    /// pattern.
    /// </summary>
    public const string DateFormat = DateTimeFormats.Date;
    public const string DateTimeFileFormat = DateTimeFormats.FileDate;
    /// <summary>
    /// Reuses the sidebar glyph from Icons rather than a resource key, so it is never looked up or
    /// translated.
    /// </summary>
    public const string CuttingIcon = RalraRa.App.UI.Icons.Cutting;
    /// <summary>Prefixes completed with an enum or column name.</summary>
    public const string KindHintPrefix = "RuleHint_";
    /// <summary>
    /// These and KindHintPrefix are incomplete keys: a name is appended to form the real one, so a
    /// sheet named Profiles gives "Excel_Sheet_Profiles", and renaming a prefix changes every
    /// completed key at once.
    /// </summary>
    public const string ProductImport_SheetPrefix = "Excel_Sheet_";
    public const string ProductImport_ColumnPrefix = "Excel_Col_";

    // ── Dialogs and start-up ──
    public const string Yes = "Common_Yes";
    public const string No = "Common_No";
    public const string Ok = "Common_Ok";
    public const string Cancel = "Common_Cancel";
    public const string ErrorTitle = "Dialog_ErrorTitle";
    public const string InfoTitle = "Dialog_InfoTitle";
    public const string QuestionTitle = "Dialog_QuestionTitle";
    /// <summary>
    /// Names and keys need not match: ActivationOffer reads Licence_ActivateNow and DiskUnavailable
    /// reads Error_DatabaseStart, so trace a text by the value, not by the constant's name.
    /// </summary>
    public const string ActivationOffer = "Licence_ActivateNow";
    public const string DiskUnavailable = "Error_DatabaseStart";
    public const string LegacyOrderWithoutSnapshot = "Start_OrdersWithoutSnapshot";
    public const string UnexpectedError = "Error_Unexpected";
    public const string AboutVersion = "About_Version";

    // ── Pages ──
    public const string CatalogTitle = "Menu_Catalog";
    public const string NavCustomers = "Menu_Customers";
    public const string CuttingMenu = "Menu_Cutting";
    public const string TabSystems = "Catalog_Tab_Systems";
    public const string TabGlass = "Catalog_Tab_Glass";
    public const string Reinforcements = "Catalog_Tab_Reinforcements";

    // ── Files ──
    public const string FileDialogFilter = "Excel_FileFilter";
    /// <summary>
    /// Despite their names, DialogSaveCutting and OrdReportDlgTitle hold the same key as
    /// FileDialogFilter, as does Items.DialogExcelReportTitle, so all of them show the Excel file
    /// filter text.
    /// </summary>
    public const string DialogSaveCutting = "Excel_FileFilter";
    public const string OrdReportDlgTitle = "Excel_FileFilter";
    /// <summary>
    /// The bill-of-materials export uses its own Bom_ExcelFilter key, so its text can differ from
    /// the shared Excel_FileFilter.
    /// </summary>
    public const string ExportBomXlsxTitle = "Bom_ExcelFilter";
    public const string ConstructorDialogFilterWindow = "Constructor_FileFilter";
    public const string ConstructorDialogFilterPng = "Constructor_PngFilter";
    public const string ConstructorDialogFilterDxf = "Constructor_DxfFilter";
    public const string ExportFileName = "Excel_DefaultFileName";
    public const string ExportSucceeded = "Excel_ExportDone";
    /// <summary>
    /// These three share Excel_ExportDone with Items.ProfitExcelExported, so any placeholders in
    /// that text must suit every caller.
    /// </summary>
    public const string DocSavedExcel = "Excel_ExportDone";
    public const string OrdReportSaved = "Excel_ExportDone";
    /// <summary>
    /// Error_FileWrite serves these five, Errors.FileSave and Items.ProfitExcelFailed;
    /// CompanySettingsForm passes it an exception message through Loc.Format when choosing a logo
    /// fails.
    /// </summary>
    public const string ExportFailed = "Error_FileWrite";
    public const string ErrFileSave = "Error_FileWrite";
    public const string CustErrSaveFile = "Error_FileWrite";
    public const string FileSaveErrorFormat = "Error_FileWrite";
    public const string ConstructorSaveProjectError = "Error_FileWrite";
    public const string ErrDatabase = "Error_LoadFailed";

    // ── Catalog ──
    public const string CatalogSaveFailed = "Catalog_SaveFailed";
    public const string CatalogSystemKindLocked = "Catalog_SystemKindUsed";
    public const string CatalogSystemCodeChangeConfirm = "Catalog_RenameAsk";
    public const string CatalogSystemCodeChangeDetail = "Catalog_ChangeCode";
    public const string SnapshotReleased = "Catalog_SnapshotsResynchronized";
    public const string ImportDone = "Import_Done";
    public const string ImportErrorFile = "Import_Err_InvalidFile";
    public const string ImportGlazingRows = "Import_Done_Glazing";
    public const string ProductImport_ApplyButtonFormat = "Import_Button";
    public const string ProductImport_ApplyError = "Import_ApplyFailed";
    public const string ProductImport_SummaryGlazing = "Import_Summary_Glazing";
    public const string ProductImport_SummaryPrices = "Import_Summary_Prices";
    public const string ProductImport_SummaryProfilesAdd = "Import_Summary_ProfilesAdd";
    public const string ProductImport_SummaryProfilesUpdate = "Import_Summary_ProfilesUpdate";
    public const string ProductImport_SummaryRejectedRows = "Import_Summary_Rejected";
    public const string GlassContradicts = "Catalog_GlassFormulaMismatch";
    public const string ExtraTitleAdd = "Editor_Extra_Add";
    public const string ExtraTitleEdit = "Editor_Extra_Edit";
    public const string HardwareAddTitle = "Editor_Hardware_Add";
    public const string HardwareEditTitle = "Editor_Hardware_Edit";
    public const string HardwareForAll = "Catalog_UniversalSystem";
    public const string NewReinforcement = "Editor_Reinforcement_Add";
    public const string ReinforcementEdit = "Editor_Reinforcement_Edit";
    public const string CatalogSystemAdd = "Editor_System_Add";
    public const string CatalogSystemEdit = "Editor_System_Edit";
    public const string RuleAddTitle = "Editor_Rule_Add";
    public const string RuleEditTitle = "Editor_Rule_Edit";
    /// <summary>
    /// Confirm_Delete also serves ConfirmDeleteCustomer, so removing a rule and removing a customer
    /// ask the same question.
    /// </summary>
    public const string CatalogRuleRemove = "Confirm_Delete";
    public const string GlazingRangeFormat = "Editor_Glazing_Range";
    public const string GlazingRuleGaps = "Editor_Glazing_Gaps";
    public const string WholeOpening = "Rule_WholeOpening";
    /// <summary>
    /// Four uniqueness constants share Validation_CodeTaken, while ExistsInSystem has a key of its
    /// own.
    /// </summary>
    public const string ValidationCodeExists = "Validation_CodeTaken";
    public const string ArticleExists = "Validation_CodeTaken";
    public const string CodeMustBeUnique = "Validation_CodeTaken";
    public const string CatalogCodeDuplicate = "Validation_CodeTaken";
    public const string ExistsInSystem = "Validation_CodeTakenInSystem";
    /// <summary>
    /// Validation_WholeNumber is reached under three names, the last named after its own key, and
    /// InvalidPriceError, ErrValueInvalid and Validation.NotNumber all read Validation_NotANumber.
    /// </summary>
    public const string MustBeInteger = "Validation_WholeNumber";
    public const string HingeCountMustBeInteger = "Validation_WholeNumber";
    public const string Validation_WholeNumber = "Validation_WholeNumber";
    public const string WeightRequired = "Validation_WeightRequiredForPerKg";
    public const string WeightRequiredForPerKg = "Validation_WeightRequiredForPerKg";
    public const string ChooseColorForPrice = "Validation_ChooseColor";
    public const string InvalidPriceError = "Validation_NotANumber";
    public const string ErrValueInvalid = "Validation_NotANumber";
    /// <summary>
    /// ErrValueMissing holds the same key as Validation.Required.
    /// </summary>
    public const string ErrValueMissing = "Validation_Required";
    public const string MinGreater = "Validation_MinAboveMax";
    public const string ReinforcementUsedInProfiles = "Catalog_ReinforcementAssigned";
    public const string ReinforcementEndDeductionChange = "Catalog_ChangeEndDeduction";
    /// <summary>
    /// The no-reinforcement entry uses the general Common_None text rather than a key of its own.
    /// </summary>
    public const string NoReinforcement = "Common_None";
    public const string ReinforcementChangeQuestion = "Catalog_ReinforcementMoveAsk";
    public const string ReinforcementLeave = "Catalog_ReinforcementKeep";
    public const string ReinforcementRecalculate = "Catalog_ReinforcementMove";
    public const string ReinforcementRecalculateConfirm = "Catalog_ReinforcementRecalculateAsk";
    public const string CurtainWallBeadBanned = "Validation_Glazing_NoBeadOnCurtainWall";

    // ── Constructor ──
    public const string ConstructorStulpPassiveFirst = "Constructor_StulpPassiveLeft";
    /// <summary>
    /// First maps to the key ending in PassiveLeft and Second to the one ending in PassiveRight.
    /// </summary>
    public const string ConstructorStulpPassiveSecond = "Constructor_StulpPassiveRight";
    public const string ConstructorPositionHint = "Constructor_PositionHint";
    public const string ConstructorSashPositionHint = "Constructor_PositionHintSash";
    public const string ConstructorPositionRange = "Constructor_PositionRange";
    public const string ConstructorPositionFromLeft = "Constructor_FromLeft";
    public const string ConstructorPositionFromRight = "Constructor_FromRight";
    public const string ConstructorPositionFromTop = "Constructor_FromTop";
    public const string ConstructorPositionFromBottom = "Constructor_FromBottom";
    public const string ConstructorFieldSizeLight = "Constructor_SizeLight";
    public const string ConstructorFieldSizeGlass = "Constructor_SizeGlass";
    public const string ConstructorFieldSizeSashOuter = "Constructor_SizeSash";
    public const string ConstructorSplitTitleVertical = "Constructor_Mullion";
    public const string ConstructorSplitTitleHorizontal = "Constructor_Transom";
    public const string ConstructorSplitTitleSashVertical = "Constructor_SashMullion";
    public const string ConstructorSplitTitleSashHorizontal = "Constructor_SashTransom";
    public const string ConstructorSplitTitleStulp = "Constructor_Stulp";
    public const string ConstructorRemoveSplitDropsSash = "Constructor_RemoveDividerConfirm";
    public const string SelectionRemoveSplitImpossible = "Constructor_RemoveDividerInner";
    public const string SelectionRemoveSplitForbidden = "Constructor_RemoveDividerStulp";
    public const string ConstructorOpenProjectError = "Constructor_OpenFailed";
    public const string ConstructorExportImageOk = "Constructor_ExportDone";
    /// <summary>
    /// Bom_NoGeometry is shared with NodeOccursWhenConstructorSizeComplete, so both cases show one
    /// text.
    /// </summary>
    public const string ConstructorValidateErrorNoConstruction = "Bom_NoGeometry";
    public const string WatermarkDemo = "Watermark_Demo";
    public const string ConstructorPartialTemplateInfo = "Constructor_ProfilesMissing";
    public const string ConstructorTemplateCheckTitle = "Constructor_CurtainWallSystemOnly";
    public const string ConstructorSlidingCheckTitle = "Constructor_SlidingSystemOnly";
    /// <summary>The refusal keys the catalog checks of Core report (CurtainWalls, SlidingFrames).</summary>
    public const string CurtainWallCatalogModelRefused = RalraRa.Core.Constructions.CurtainWalls.SystemOnlyKey;
    /// <summary>
    /// Because these values are Core's constants, a key renamed in Core is renamed here too, and
    /// the resources then need an entry under the new name.
    /// </summary>
    public const string CurtainWallCatalogPanelRefused = RalraRa.Core.Constructions.CurtainWalls.NotCurtainWallSystemKey;
    public const string SlidingFrameModelRefused = RalraRa.Core.Constructions.SlidingFrames.SlidingOnlyKey;
    public const string SlidingFrameCatalogModelRefused = RalraRa.Core.Constructions.SlidingFrames.FrameNotSlidingKey;
    public const string TemplateMismatchWhatCurtainWall = "Constructor_SystemCurtainWallBlocked";
    public const string TemplateMismatchWhatCurtainWallPanel = "Constructor_SystemNotCurtainWallBlocked";
    public const string TemplateMismatchWhatSliding = "Constructor_SystemSlidingBlocked";
    public const string TemplateMismatchWhatGeneric = "Constructor_SystemBlocked";
    public const string TemplateMismatchOfferReopen = "Constructor_SystemStartTemplate";
    public const string Total = "Bom_TotalIn";
    public const string EstimateIsIncomplete = "Bom_PriceIncomplete";
    public const string NodeOccursWhenConstructorSizeComplete = "Bom_NoGeometry";
    public const string ExportBomFileNameFormat = "Bom_FileName";
    public const string ExportBomTitleFormat = "Bom_DocTitle";
    public const string SystemFormat = "Bom_DocSystem";
    public const string ColorFormat = "Bom_DocColor";
    public const string NodeDefaultColor = "Constructor_NoColor";
    public const string ExportBomCreatedFormat = "Bom_DocDate";
    public const string BomSavedFormat = "Bom_ExportDone";

    // ── Customers and orders ──
    public const string SearchPlaceholder = "Customers_SearchPlaceholder";
    public const string ConfirmDeleteCustomer = "Confirm_Delete";
    public const string CustomerHasOrders = "Customers_HasOrders";
    public const string ModNewOrder = "Editor_Order_New";
    public const string OrderItem_Header = "Editor_AddToOrder";
    public const string FixedPrice_Header = "Editor_OrderItem_Edit";
    public const string ProfitPreview_Format = "Order_ProfitPreview";
    public const string OrderMarkupLabel = "Field_MarkupPercent";
    public const string OrderDiscountLabel = "Field_Discount";
    public const string TermsErrorFormat = "Order_TermsInvalid";
    public const string NoCustomerPrice = "Order_ItemPriceIncomplete";
    public const string OrderAdvance = "Order_AdvanceLine";
    public const string OrderAtALoss = "Order_LossLines";
    public const string OrderAtTotalLoss = "Order_LossTotal";
    public const string OrderBalance = "Order_BalanceLine";
    public const string OrderCurrencyHasPayments = "Order_CurrencyHasPayments";
    public const string OrderCurrencyNoticeKeepAmounts = "Order_CurrencyConvertAsk";
    public const string OrderRateMissing = "Order_CurrencyNoRate";
    public const string OrderItemsRateMissing = "Order_FixedPricesNeedRate";
    public const string OrderExtraCalculatedQuantity = "Order_ExtraAutoQuantity";
    public const string OrderExtraCatalogPrice = "Order_ExtraCatalogPrice";
    /// <summary>
    /// OrderExtraNotPricedYet and ExtraZeroPrice share Order_ExtraPriceFailed, just as
    /// OrderExtraStandalone and ExtraGlobal share Order_ExtraOwnerOrder.
    /// </summary>
    public const string OrderExtraNotPricedYet = "Order_ExtraPriceFailed";
    public const string OrderExtraNotSetYet = "Order_ExtraIncomplete";
    public const string OrderExtraStandalone = "Order_ExtraOwnerOrder";
    public const string OrderExtrasIncomplete = "Order_ExtrasIncompleteAsk";
    public const string PaymentAdvanceDefaultHint = "Order_AdvanceHint";
    public const string PaymentOverWarning = "Order_PaidSoFar";
    /// <summary>
    /// Payment_VoidedText also labels voided rows of the payment report through OrdReportVoided.
    /// </summary>
    public const string PaymentPrintedNotice = "Payment_PrintedText";
    public const string PaymentVoidedNotice = "Payment_VoidedText";
    /// <summary>
    /// Same key as Validation.RangeInclusive.
    /// </summary>
    public const string ValidationBetween = "Validation_Range";
    public const string ValidationField = "Order_FieldError";
    public const string ViewOrderAdvancePercentLabel = "Field_AdvancePercent";
    public const string ChangeStatusTo = "Order_StatusTo";
    public const string ConfirmDeletePayment = "Payment_DeleteAsk";
    public const string ConfirmVoidPayment = "Payment_VoidWhat";
    public const string CannotVoidPayment = "Payment_Void";
    public const string LineShapeNotOpened = "Order_PositionUnreadable";
    public const string OrderBusy = "Order_Locked";
    public const string Markup = "Order_MarkupOnCost";
    public const string FrozenOn = "Order_PriceFrozenAt";
    /// <summary>Completed with the snapshot origin (Confirmation, Upgrade, Manual).</summary>
    public const string SnapshotFrom = "Order_SnapshotTaken_";
    /// <summary>
    /// Not a resource key: "g" is the standard .NET general short date and time pattern, laid out
    /// in the order of the culture it is formatted with.
    /// </summary>
    public const string DateTimeFormat = "g";
    /// <summary>
    /// A literal middle dot padded with spaces, placed between two texts without lookup.
    /// </summary>
    public const string MarkupSeparator = " · ";

    // ── Order documents (OrderResources): file names ──
    public const string ForAcceptance = "Pdf_FileConfirmation";
    public const string ForOffer = "Pdf_FileQuote";
    public const string ForProductionSheet = "Pdf_FileDrawings";
    public const string ForSupply = "Pdf_FileGlass";
    public const string ForHardwareList = "Pdf_FileHardware";

    // ── Payment report ──
    public const string OrdReportFromAfterTo = "Payments_PeriodInvalid";
    public const string OrdReportVoided = "Payment_VoidedText";
    public const string OrdPaymentTotal = "Payments_CurrencyTotal";
    public const string OrdReportEmpty = "Payments_NoneInPeriod";
    public const string OrdReportSummary = "Payments_Summary";
    public const string OrdReportFileName = "Payments_FileName";

    // ── Cutting ──
    public const string CuttingSelectOrder = "Cutting_NoOrders";
    public const string CuttingSelectLength = "Cutting_NoLengthChosen";
    public const string CuttingQuestionSkipUnbilled = "Cutting_AlreadyCutWarning";
    public const string DialogFileCutting = "Cutting_FileName";
    public const string CuttingPdfTitle = "Cutting_PdfFile";
    public const string CuttingConfirmPrompt = "Cutting_ConfirmQuestion";
    public const string ConfirmWarnings = "Cutting_ConfirmWithWarnings";
    public const string CuttingConfirmedInfo = "Cutting_Confirmed";
    public const string CuttingSummary = "Cutting_Summary";

    // ── Order extras editor ──
    public const string ExtraCustom = "Order_ExtraByHand";
    public const string ExtraNew = "Editor_OrderExtra_Add";
    public const string ExtraEdit = "Editor_OrderExtra_Edit";
    public const string ExtraGlobal = "Order_ExtraOwnerOrder";
    public const string ExtraRule = "Order_ExtraRule";
    public const string ExtraZeroQuantity = "Order_ExtraQuantityFailed";
    public const string ExtraZeroPrice = "Order_ExtraPriceFailed";
    public const string ExtraManualPrice = "Order_ExtraPriceManual";
    public const string ExtraMarkup = "Order_ExtraWithMarkup";
    public const string ExtraDefaultQuantity = "Order_ExtraDefaultQuantity";

    /// <summary>Texts of the editors' validation messages (Keys.Validation).</summary>
    public static class Validation
    {
        public const string Required = "Validation_Required";
        public const string MaxLength = "Validation_TooLong";
        public const string NotNumber = "Validation_NotANumber";
        public const string RangeInclusive = "Validation_Range";
        public const string RangeExclusive = "Validation_RangeExclusive";
    }

    /// <summary>Entries of the constructor's pickers (Keys.Loc).</summary>
    public static class Loc
    {
        /// <summary>
        /// Inside Keys the name Loc means this nested class, which hides any outer type of that
        /// name, so code written here must qualify the localisation type to reach it.
        /// </summary>
        public const string ConstructionDefaultNamed = "Constructor_ProfileDefault";
        public const string ConstructionDefaultNone = "Constructor_NoProfile";
        public const string ConstructionProfileNone = "Constructor_ProfileNone";
        public const string HardwareDefaultNone = "Constructor_HardwareNone";
        public const string GasketDefault = "Constructor_GasketNone";
        public const string ProfileArchivedOption = "Constructor_ProfileArchived";
        public const string MissingCodeOption = "Constructor_NotInCatalog";
    }

    /// <summary>PDF export texts (LocKeys.Tabs, LocKeys.Pdf, LocKeys.Errors).</summary>
    public static class Tabs
    {
        /// <summary>
        /// PdfSaved uses the general Common_FileSaved key, not a PDF-specific one.
        /// </summary>
        public const string PdfFilter = "Pdf_FileFilter";
        public const string PdfSaved = "Common_FileSaved";
    }

    public static class Pdf
    {
        public const string Overflow = "Pdf_GenerationFailed";
    }

    public static class Errors
    {
        public const string FileSave = "Error_FileWrite";
    }

    /// <summary>Profit report texts.</summary>
    public static class Items
    {
        public const string ProfitReportPick = "Payments_PeriodInvalid";
        public const string ProfitTotal = "Profit_CurrencyTotal";
        /// <summary>
        /// PayTotalAll, PaymentsNone and PaymentsSummary hold the same keys as OrdPaymentTotal,
        /// OrdReportEmpty and OrdReportSummary of the payment report.
        /// </summary>
        public const string PayTotalAll = "Payments_CurrencyTotal";
        public const string ProfitReportNone = "Profit_NoneInPeriod";
        public const string ProfitReportSummary = "Profit_Summary";
        public const string ProfitUndated = "Profit_UndatedConfirmed";
        public const string ProfitUndatedDelivery = "Profit_UndatedCompleted";
        public const string PaymentsNone = "Payments_NoneInPeriod";
        public const string PaymentsSummary = "Payments_Summary";
        public const string ProfitDebtsTitle = "Profit_DebtTitle";
        public const string ProfitUnknownOne = "Profit_UnknownCost";
        public const string ProfitAssembly = "Profit_OrderLines";
        public const string ProfitConfiguration = "Profit_UnreadableSystem";
        public const string ProfitReportFileName = "Profit_FileName";
        public const string DialogExcelReportTitle = "Excel_FileFilter";
        public const string ProfitExcelExported = "Excel_ExportDone";
        public const string ProfitExcelFailed = "Error_FileWrite";
        /// <summary>Shown as is in a cell with nothing to show.</summary>
        public const string ProfitReportNothing = "";
        /// <summary>
        /// ProfitUnknown is the literal dash, equal to NoAmount, and like ProfitReportNothing it is
        /// shown without lookup.
        /// </summary>
        public const string ProfitUnknown = "—";
    }
}

/// <summary>Date and number formats of the App screens.</summary>
public static class DateTimeFormats
{
    /// <summary>
    /// Two-digit day, two-digit month and four-digit year, joined by dots.
    /// </summary>
    public const string Date = "dd.MM.yyyy";
    public const string Iso = "yyyy-MM-dd";
    /// <summary>
    /// FileDate equals Iso; with the year first and fixed widths, names built from it sort by date
    /// when sorted as text.
    /// </summary>
    public const string FileDate = "yyyy-MM-dd";
    /// <summary>
    /// Custom numeric format: at least one whole digit and exactly two decimals, so 3.5 shows as
    /// "3.50"; the dot stands for the culture's decimal separator.
    /// </summary>
    public const string Decimal2 = "0.00";
    public const string Percent = "%";
}
