namespace Gallerel.Model.Config;

/// <summary>
/// Kinds of custom value; 3 to 98 have no name here.
/// </summary>
public enum CustomValueType
{
    Text = 1,
    File = 2,
    MaxPredefinedConstant = 99
}
