using CommunityToolkit.Mvvm.ComponentModel;
using RalraRa.Core.Common;

namespace RalraRa.App.ViewModels.Cutting;

/// <summary>
/// One stock length the cutting optimiser may use, as shown in the checked
/// list, bridged for two-way checkbox binding. Every length starts checked.
/// </summary>
public sealed partial class StockLengthOption : ObservableObject
{
    public StockLengthOption(decimal lengthMm)
    {
        LengthMm = lengthMm;
        // Checked by default so every length is used until the user unchecks it.
        IsChecked = true;
    }

    public decimal LengthMm { get; }

    public string Text => Format(LengthMm);

    [ObservableProperty]
    public partial bool IsChecked { get; set; }

    private static string Format(decimal value) => DecimalParser.Format(value);
}
