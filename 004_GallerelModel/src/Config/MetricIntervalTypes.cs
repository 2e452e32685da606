namespace Gallerel.Model.Config;

/// <summary>
/// Bit flags: Hourly is 1, and each later value doubles, up to Fixed_DayOfMonth at 32.
/// </summary>
[Flags]
public enum MetricIntervalTypes
{
    None = 0,
    Hourly = 1 << 0,
    Daily = 1 << 1,
    Monthly = 1 << 2,
    Yearly = 1 << 3,
    Fixed_TimeOfDay = 1 << 4,
    Fixed_DayOfMonth = 1 << 5
}
