/*
 * Checks how a Collection+JSON reply reads back into model objects after a JSON round trip.
 * OverTheWire wraps values as items with fixed paging, and the tests read them back with ToObject,
 * with or without the paging, and with ToBolean.
 */
using System.Collections.Generic;
using Gallerel.Model.Config;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Newtonsoft.Json;
using Xunit;

namespace GallerelModel.Tests;

public class CollectionJsonTests
{
    private static ApiCollection OverTheWire(params object[] data)
    {
        var items = new List<Item>();
        foreach (var d in data)
            items.Add(new Item { Data = d });

        // The paging is the same on every call: page 2, two items on it, five available in all.
        var reply = new ApiCollection { Collection = new Collection { Items = items, Pagination = new Pagination { Page = 2, NumberOfItems = 2, TotalNumberOfItemsAvailable = 5 } } };
        // Serializing and reading back makes the items hold what a reply over HTTP holds, not the
        // objects put in.
        return JsonConvert.DeserializeObject<ApiCollection>(JsonConvert.SerializeObject(reply));
    }

    [Fact]
    public void A_reply_with_several_items_reads_back_as_a_list_with_its_paging()
    {
        var reply = OverTheWire(new Role { RoleId = 0, Name = "Administrators" }, new Role { RoleId = 4, Name = "Operators" });

        List<Role> roles = reply.ToObject<List<Role>>(out Pagination pagination);

        Assert.Equal(new[] { "Administrators", "Operators" }, roles.ConvertAll(r => r.Name));
        Assert.Equal(4, roles[1].RoleId);
        Assert.Equal(5, pagination.TotalNumberOfItemsAvailable);
    }

    [Fact]
    public void A_single_item_reads_back_as_its_object_a_flag_or_a_list()
    {
        Assert.Equal("Administrators", OverTheWire(new Role { Name = "Administrators" }).ToObject<Role>().Name);
        Assert.True(OverTheWire("True").ToBolean());
        // With no items at all, ToBolean gives false.
        Assert.False(OverTheWire().ToBolean());
        Assert.Equal(2, OverTheWire(new[] { new Role(), new Role() }).ToObject<List<Role>>().Count);
    }
}
