/*
 * Base for key-value parameters: a Key, a Value string, the name of its DataType and a
 * description, with audit data.
 */
namespace Gallerel.Model.Config.Interfaces;

public abstract class Parameter : ConfigCreatedChangedItem, IParameter
{
    public string Key { get; set; }


    ///<example>
    ///Excluded Messages:%message_type_name%,unknown|%application_name%
    ///</example>
    public string Value { get; set; }

    public string DataType { get; set; }

    public string Description { get; set; }
}
