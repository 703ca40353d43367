/*
 * Loads an existing customer, or a blank one, into editable text properties and builds a new
 * Customer from them. The constructor copies each field, turning nulls into empty strings, and
 * calls EndInitialization last. Validate records length limits, a required name and an email check
 * into the collector it is given.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RalraRa.App.Localization;
using RalraRa.App.ViewModels.Common;
using RalraRa.Core.Orders;

namespace RalraRa.App.ViewModels.Orders;

/// <summary>
/// ViewModel редактора клиента. Dirty-tracking и <c>CloseRequest</c> — через
/// общий базовый тип редакторов.
/// Отдельные поля телефона/email/адреса/ИНН/примечания остаются своими.
/// </summary>
public sealed partial class CustomerEditorViewModel : EditorViewModel
{
    /// <summary>
    /// Stays empty unless BalanceText is set in an object initializer, so HasBalance is false by
    /// default.
    /// </summary>
    private readonly string _balanceText = string.Empty;

    /// <summary>
    /// A null customer means add mode: the base receives true and the title comes from AddTitleKey
    /// rather than EditTitleKey.
    /// </summary>
    public CustomerEditorViewModel(Loc loc, Customer? existing) : base(loc, existing is null)
    {
        var customer = existing ?? new Customer();
        Name = customer.Name;
        Phone = customer.Phone ?? string.Empty;
        Email = customer.Email ?? string.Empty;
        Address = customer.Address ?? string.Empty;
        TaxId = customer.TaxId ?? string.Empty;
        Note = customer.Note ?? string.Empty;
        // Runs only after every property has been seeded from the customer.
        EndInitialization();
    }

    [ObservableProperty] private string name;
    [ObservableProperty] private string phone;
    [ObservableProperty] private string email;
    [ObservableProperty] private string address;
    [ObservableProperty] private string taxId;
    [ObservableProperty] private string note;

    /// <summary>Баланс, только для отображения.</summary>
    public string BalanceText { get => _balanceText; init => _balanceText = value; }

    /// <summary>Показывать ли строку баланса в карточке просмотра (пустая по умолчанию).</summary>
    public bool HasBalance => _balanceText.Length > 0;

    protected override string AddTitleKey => Loc.CustomerAdd;

    protected override string EditTitleKey => Loc.CustomerEdit;

    /// <summary>
    /// Only Name is trimmed. The other fields are copied as typed, and empty strings are not turned
    /// back into null.
    /// </summary>
    public Customer ToCustomer() => new()
    {
        Name = Name.Trim(),
        Phone = Phone,
        Email = Email,
        Address = Address,
        TaxId = TaxId,
        Note = Note,
    };

    protected override void Validate(ErrorCollector errors)
    {
        errors.Required(nameof(Name), Name, Customer.NameMaxLength);
        errors.MaxLength(nameof(Phone), Phone, 100);
        errors.MaxLength(nameof(Address), Address, 200);
        errors.MaxLength(nameof(TaxId), TaxId, 100);
        errors.MaxLength(nameof(Note), Note, 500);
        // The '@' check runs only when MaxLength returns a value: "abc" gets InvalidEmail, while
        // "a@b" passes.
        string? email = errors.MaxLength(nameof(Email), Email, 100);
        if (email is not null && !email.Contains('@'))
        {
            errors.Add(nameof(Email), Loc.InvalidEmail);
        }
    }
}
