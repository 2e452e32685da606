namespace Gallerel.Model.Queries;

using Gallerel.Model.Config.Types;

/// <summary>
/// Filters items of a type by id, or by a text found in their name or description.
/// </summary>
public class ItemWhere : ItemIdWhere
{
    public ItemWhere()
    {
    }

    public ItemWhere(ConfigItemTypes type, int id) : base(type, id)
    {
    }

    /// <summary>
    /// The text is looked for in both the name and the description.
    /// </summary>
    public ItemWhere(ConfigItemTypes type, string filter) : base(type)
    {
        Name = filter;
        Description = filter;
    }

    public string Name { get; set; }

    public string Description { get; set; }
}
