namespace Gallerel.Model.Config;

/// <summary>
/// Column setup modes, stored as a byte.
/// </summary>
public enum CustomizedColumsConfigurationType : byte
{
    Default = 0,
    Advanced = 1,
    DisplayFieldConfiguration = 2
}
