namespace Gallerel.Model.Config;

/// <summary>
/// A value of a user defined field.
/// </summary>
[Serializable]
public class UserDefinedFieldValue
{
}
