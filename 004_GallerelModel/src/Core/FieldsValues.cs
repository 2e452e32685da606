namespace Gallerel.Model.Core;

/// <summary>
/// An item's values with the JSON schema of its fields, for a form.
/// </summary>
public class FieldsValues
{
    public object Values { get; set; }

    public string Fields { get; set; }
}
