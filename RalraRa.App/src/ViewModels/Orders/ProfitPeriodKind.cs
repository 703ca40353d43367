using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using RalraRa.App.Services;

namespace RalraRa.App.ViewModels.Orders;

/// <summary>Período seleccionado en el resumen de costos y ganancias.</summary>
public enum ProfitPeriodKind
{
    /// <summary>
    /// Month is the zero value, so a default ProfitPeriodKind selects a month.
    /// </summary>
    Month,
    Range,
    Year
}
