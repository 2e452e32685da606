namespace Gallerel.Model.Config;

/// <summary>
/// Uses TimeUnit's numbers, so casting between the two enums keeps the same unit.
/// </summary>
public enum UnitType
{
    Seconds = TimeUnit.Seconds,
    Minutes = TimeUnit.Minutes,
    Hours = TimeUnit.Hours,
    Days = TimeUnit.Days,
    Weeks = TimeUnit.Weeks,
    Months = TimeUnit.Months,
    Years = TimeUnit.Years
}
