namespace Gallerel.Model.Config;

/// <summary>
/// Time units from seconds up to years, numbered 0 to 6.
/// </summary>
public enum TimeUnit
{
    Seconds = 0,
    Minutes = 1,
    Hours = 2,
    Days = 3,
    Weeks = 4,
    Months = 5,
    Years = 6
}
