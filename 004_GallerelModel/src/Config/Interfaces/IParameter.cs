/*
 * Key-value parameter with a data type name and a description.
 */
namespace Gallerel.Model.Config.Interfaces
{
    public interface IParameter
    {
        string Key { get; set; }
        string Value { get; set; }

        string DataType { get; set; }
        string Description { get; set; }
    }
}
