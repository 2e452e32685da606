namespace Gallerel.Model.Config
{
    /// <summary>
    /// Field rule kinds: XPath or regular expression.
    /// </summary>
    public enum UserDefinedFieldType
    {
        Xpath = 1,
        RegExp = 2
    }
}
