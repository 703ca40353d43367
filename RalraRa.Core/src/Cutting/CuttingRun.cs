namespace RalraRa.Core.Cutting;

/// <summary>One confirmed cutting run — what was cut, from which orders.</summary>
public class CuttingRun
{
    /// <summary>
    /// Store-assigned identity of the run.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// The combined order label; Offcut.SourceOrderNumber keeps at most its first 100 characters.
    /// </summary>
    public string OrderNumbers { get; set; } = string.Empty;

    /// <summary>The computed plan, serialized at confirm time so the run's PDF can be re-rendered later.</summary>
    public string PlanJson { get; set; } = string.Empty;

    public DateTime ConfirmedAtUtc { get; set; }

    public int NewBarCount { get; set; }

    public decimal WasteMm { get; set; }

    /// <summary>
    /// Link rows to the orders the run covers, holding only the two ids.
    /// </summary>
    public List<CuttingRunOrder> Orders { get; set; } = [];
}

/// <summary>One order belonging to a confirmed cutting run.</summary>
public class CuttingRunOrder
{
    public int CuttingRunId { get; set; }

    public int OrderId { get; set; }
}
