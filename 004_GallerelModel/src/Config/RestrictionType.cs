namespace Gallerel.Model.Config;

/// <summary>
/// Access mode: unrestricted is 0, restricted is 1.
/// </summary>
public enum RestrictionType
{
    Unrestricted = 0,
    Restricted = 1
}
