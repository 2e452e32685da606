namespace Gallerel.Model.Config;

/// <summary>
/// A value collected for a lookup key.
/// </summary>
[Serializable]
public class KeyValue
{
}
