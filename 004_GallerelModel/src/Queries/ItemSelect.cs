/*
 * Describes an item type to load and, as a tree of this class, the related types to load with it.
 * Each Include appends a child and returns the same instance, so chained calls all add to one
 * parent.
 */
namespace Gallerel.Model.Queries;

using System.Collections.Generic;
using Gallerel.Model.Config.Types;

public class ItemSelect
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="ItemSelect" /> class.
    /// </summary>
    public ItemSelect()
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="ItemSelect" /> class.
    /// </summary>
    public ItemSelect(ConfigItemTypes type)
    {
        Type = type;
    }

    public ConfigItemTypes Type { get; set; }

    public List<ItemSelect> Included { get; set; }

    public ItemSelect Include (ConfigItemTypes type){
        
        // The list is created on first use, so Included stays null when nothing was included.
        if (Included == null)
        {
            Included = new List<ItemSelect>();
        }

        Included.Add(new ItemSelect(type));
        return this;
    }

    public ItemSelect Include (ItemSelect itemSelect)
    {
        
        if (Included == null)
        {
            Included = new List<ItemSelect>();
        }

        // The given selection is added as it is, so a child can carry its own nested includes.
        Included.Add(itemSelect);
        return this;
    }

    
}
