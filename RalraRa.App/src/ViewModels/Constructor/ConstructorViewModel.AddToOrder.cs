using System.Globalization;
using CommunityToolkit.Mvvm.Input;
using RalraRa.App.Services;
using RalraRa.App.ViewModels.Orders;
using RalraRa.Core.Common;
using RalraRa.Core.Constructions;
using RalraRa.Core.Orders;
using RalraRa.Data.Services;

namespace RalraRa.App.ViewModels.Constructor;

/// <summary>Xml-designer constructor page.</summary>
public sealed partial class ConstructorViewModel : PageViewModel
{
    /// <summary>Saves this construction to the selected order.</summary>
    /// <returns>The save task.</returns>
    [RelayCommand(CanExecute = nameof(AddToOrderCanExecute))]
    public async Task AddToOrderAsync()
    {
        // Both saving commands first check that editing is allowed and quietly stop when it is
        // not.
        if (!_gate.EnsureCanEdit())
        {
            return;
        }

        Construction? construction = Construction;
        if (construction is null || Geometry is null)
        {
            _dialogs.ShowError(Loc["Bom_NoGeometry"]);
            return;
        }

        ConstructionAnalysis? analysis = Analysis;
        if (analysis is not null)
        {
            // Any missing material stops the add and lists every missing item, one per line.
            // Without an analysis this check is skipped.
            IReadOnlyList<ValidationError> missing = MaterialUsage.Missing(analysis);
            if (missing is { Count: > 0 })
            {
                _dialogs.ShowError(string.Join("\n", missing.Select(Loc.Text)));
                return;
            }
        }
        IReadOnlyList<CustomerSummary> customers = await _customers.ListAsync();
        IReadOnlyList<OrderSummary> all = await _orders.ListEditableAsync();
        string defaultDetail = Loc.EnumText(construction.Type) + " · " + OrderFormat.Size(construction.WidthMm, construction.HeightMm);
        AddToOrderEditorViewModel editor = new(
            Loc,
            _dialogs,
            _customers,
            customers,
            all,
            defaultDetail,
            _orders,
            AddItemToOrderAsync);
        // Filled by the save handler, which runs inside the dialog. The order opens only when the
        // dialog succeeds, a save returned an id and the user confirms.
        int? id = default;
        string? customer = null;
        editor.SetSaveHandler(async () =>
        {
            (id, customer) = await editor.SaveAsync();
            // A null id keeps the editor open.
            return id != null;
        });
        if (_dialogs.ShowEditor(editor) && id is { } orderId &&
            _dialogs.Confirm(Loc.Format("Constructor_AddedToOrder", [customer])))
        {
            await _navigator.OpenOrderAsync(orderId);
        }
    }

    /// <summary>Saves this construction to a selected order.</summary>
    /// <returns>The save task.</returns>
    [RelayCommand(CanExecute = nameof(SaveEditCanExecute))]
    public async Task SaveEditAsync()
    {
        if (!_gate.EnsureCanEdit())
        {
            return;
        }

        OrderItemEditRequest? request = EditRequest;
        if (request is null || Construction is not { } construction)
        {
            return;
        }

        OrderItem item = request.Item;
        // Kept before SetConstruction overwrites it, so the change check after saving has
        // something to compare against.
        string oldConstruction = item.ConstructionJson;
        item.SetConstruction(construction);
        item.Thumbnail = ExportThumbnailPng();
        try
        {
            await _orders.UpdateItemAsync(item);
        }
        catch (OrderLockedException)
        {
            // A locked order leaves the item unsaved and the page open.
            _dialogs.ShowError(Loc["Order_Locked"]);
            return;
        }

        // The order line edit is ended before the page leaves for the order, here and in
        // EditAsync.
        EndOrderEdit();
        await _navigator.OpenOrderAsync(request.OrderId);
        // The note appears only when the price is fixed and the saved JSON actually differs, so
        // saving an unchanged design stays silent.
        if (item.IsPriceFixed && item.ConstructionJson != oldConstruction)
        {
            _dialogs.ShowInfo(Loc.Format("Orders.AddToOrderLocked", [$"{item.Position}. {item.Name}"]));
        }
    }

    /// <summary>Edits an embedded order item.</summary>
    /// <returns>The edit task.</returns>
    [RelayCommand(CanExecute = nameof(EditCanExecute))]
    private async Task EditAsync()
    {
        OrderItemEditRequest? request = EditRequest;
        if (request is null)
        {
            return;
        }

        EndOrderEdit();
        await _navigator.OpenOrderAsync(request.OrderId);
    }

    /// <summary>A drawn construction can be added to an order while no order line is being edited.</summary>
    private bool AddToOrderCanExecute() => Construction is not null && EditRequest is null;

    /// <summary>The edited order line can be saved while it is open here.</summary>
    private bool SaveEditCanExecute() => Construction is not null && EditRequest is not null;

    /// <summary>Going back to the order needs an order line open here.</summary>
    private bool EditCanExecute() => EditRequest is not null;

    /// <summary>Builds the glazing issue texts of a construction.</summary>
    /// <param name="construction">The construction.</param>
    /// <param name="catalog">The catalog.</param>
    /// <returns>One text per glazing issue.</returns>
    private IEnumerable<string> GlazingIssueTexts(Construction construction, ConstructionCatalog catalog)
    {
        IReadOnlyList<GlazingIssue> issues = GlazingTable.Issues(construction, catalog);
        if (issues.Count == 0)
        {
            yield break;
        }

        // Pane names are the 1-based index among all fields, counting fields without a node, so a
        // numbering gap marks a skipped field. A missing analysis or geometry leaves the map
        // empty.
        Dictionary<Guid, string> paneNames = Analysis?.Geometry?.Fields
            .Select((field, index) => (field.Field.Id, Name: (index + 1).ToString(CultureInfo.InvariantCulture)))
            .ToDictionary(pair => pair.Id, pair => pair.Name) ?? [];
        foreach (GlazingIssue issue in issues)
        {
            // A pane missing from the map shows as "?" instead of failing.
            yield return Loc.Format("Constructions.GlazingIssue", [paneNames.GetValueOrDefault(issue.Pane.Id, "?"), issue.GlassCode, DecimalParser.Format(issue.ThicknessMm)]);
        }
    }
}
#pragma warning restore CS1591

/// <summary>Error item text.</summary>
public sealed record ConstructionErrorItem(Guid? NodeId, string Text);

/// <summary>Template item text.</summary>
public sealed record TemplateItem(ConstructionTemplate Template, string Text, string MissingText);
