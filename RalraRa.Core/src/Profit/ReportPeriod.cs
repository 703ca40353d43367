namespace RalraRa.Core.Profit;

/// <summary>
/// An inclusive range that selects which orders land in a profit report - «за месяц» is
/// [01..last], «за год» is [01.01..31.12] and nothing else. The period is a plain value so the
/// report, the grouping behind it and the tests all see the same rule; the bounds are inclusive
/// because a report building covers the hours of its last day, not strictly before its midnight.
/// </summary>
public sealed record ReportPeriod(DateOnly From, DateOnly To)
{
    /// <summary>
    /// A calendar month, its year and number both journal inputs - a year that does not exist is a
    /// lie the caller must not be able to type, so a bad number throws inside <see cref="DateOnly"/>.
    /// </summary>
    public static ReportPeriod Month(int year, int month)
    {
        var first = new DateOnly(year, month, day: 1);
        // One month forward then one day back lands on the month's last day, e.g. 2024-02-01 gives
        // 2024-02-29, so leap years and short months need no table.
        return new ReportPeriod(first, first.AddMonths(1).AddDays(-1));
    }

    /// <summary>A calendar year - «за год».</summary>
    public static ReportPeriod Year(int year) => new(new DateOnly(year, month: 1, day: 1), new DateOnly(year, month: 12, day: 31));

    /// <summary>False when <see cref="From"/> is after <see cref="To"/> - the report over it is empty.</summary>
    public bool IsValid => From <= To;

    /// <summary>Whether <paramref name="day"/> falls inside the period, both ends included.</summary>
    public bool Contains(DateOnly day) => day >= From && day <= To;

    /// <summary>
    /// Every calendar month at least partly inside the period - «покрыто января–сентября» walks
    /// from here. Empty for an invalid period, and a month the period only grazes still counts as
    /// covered: the period cannot deliver a complete report for it, and the report must say that.
    /// </summary>
    public IEnumerable<DateOnly> Months()
    {
        // Start from the first of From's month so a period opening mid-month still yields that
        // month; with From after To the loop never runs.
        var month = new DateOnly(From.Year, From.Month, day: 1);
        while (month <= To)
        {
            yield return month;
            // AddMonths on a day-1 date never clamps, so every step stays on the first of a month.
            month = month.AddMonths(1);
        }
    }
}
