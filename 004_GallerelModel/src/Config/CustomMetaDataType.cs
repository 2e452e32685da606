namespace Gallerel.Model.Config;

/// <summary>
/// Input or display kinds for a custom metadata field, from text to diagrams, files and tables.
/// </summary>
public enum CustomMetaDataType
{
    TextField,
    TextArea,
    Link,
    Select,
    MultiSelect,
    CheckBox,
    Table,
    Attachment,
    DateTime,
    Date,
    Markdown,
    MermaidDiagram,
    EmbeddedFile,
    DataTable,
    Password,
    Regex,
    UrlLink
}
