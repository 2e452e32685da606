// ReSharper disable once CheckNamespace

namespace Gallerel.Model.Config;

/// <summary>
/// Holds only one mode so far, Default.
/// </summary>
public enum IntegrationLandscapeDisplayMode
{
    Default
}
